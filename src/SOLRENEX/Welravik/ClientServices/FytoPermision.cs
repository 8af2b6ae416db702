namespace SOLRENEX.Welravik.ClientServices
{
    /// <summary>
    /// Values are explicit; renumbering changes the integer meaning of every level.
    /// </summary>
    public enum FytoPermision : int
    {
        View = 0,               // Uzivatel, ktery muze sledovat komoru, smi v ridicim softwaru pouze cist hodnoty
        Control = 1,            // Uzivatel, ktery muze ovladat komoru
        Security = 2,           // Uzivatel smi operovat s uzivateli
        System = 3              // Interni system - smi vse
    }
}
