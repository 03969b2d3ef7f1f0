namespace SMathStudio
{
    //вид панели
    public enum TabsType
    {
        Number, Matrix, Symbols, Functions, Systems, Boolean
    }

    //написание имён функций
    public enum LangType
    {
        Euro, World
    }
}
