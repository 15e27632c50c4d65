/// <summary>
/// Plain holder of five string fields and two integer fields; the constructor sets both integers to
/// zero.
/// </summary>
public class CDBT
{
    public string name;
    public string cstr;
    public string rdir;
    public string ctyp;
    public string vers;
    public int dtyp;
    public int tc;

    public CDBT()
    {
        dtyp = 0;
        tc = 0;
    }

} // end CDBT
