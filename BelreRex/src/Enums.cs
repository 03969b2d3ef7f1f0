namespace BelreRex
{
    //тип элемента выражения
    public enum EquType
    {
        Operand, Operator, Function, Bracket, Other
    }

    //значение или бесконечность
    public enum InfType
    {
        val, inf, _inf
    }

    //тип числа
    public enum EquVar
    {
        TDouble, TDrob, TInfinity, TComplex, TMatrix, TSystem, TNumber
    }

    //тип элемента листа
    public enum ElType
    {
        Equ, Txt, Are, Pic,
    }
}
