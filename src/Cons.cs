/// <summary>
/// Plain record of string, integer and flag fields; the constructor sets only btab, to false.
/// </summary>
public class Cons
{
    public string ctyp;
    public string ntab;
    public string ncol;
    public int ipos;
    public int jtab;
    public string rtab;
    public string rcol;
    public int rpos;
    public int itab;
    public bool btab;
    
    public Cons()
    {
        btab = false;
    }

} // end Cons
