using System;

namespace ioman
{
    public enum CornerType
    {
        Rad, Deg,
        Degree = Deg, Градусы = Deg,
    }

    public enum AnswerType
    {
        All, Real, Imaginary, Single, Standart,
        Действительные = Real, Мнимые = Imaginary, Argument = Single, Любой = Standart,
    }

    public enum FractionType
    {
        None, Fraction, Auto,
        Decimal = None, Rationalzahl = Fraction, Ratsio = Auto,
    }

    public enum SysSettings
    {
        None,
        UnRepeatable,
        ISO = None,
    }
}
