/*
 * Enumerations behind the LangSelection settings: angle unit, answer filter, fraction display and
 * system-solving mode.
 */
using System;

namespace ioman
{
    public enum CornerType
    {
        Rad, Deg,
    }

    public enum AnswerType
    {
        All, Real, Imaginary, Single, Standart
    }

    public enum FractionType
    {
        None, Fraction, Auto,
    }

    public enum SysSettings
    {
        None,
        UnRepeatable,
    }
}
