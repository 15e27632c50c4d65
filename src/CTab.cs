/*
 * Holds one named entry with integer counters, position and size values, and six lists that the
 * constructor creates empty.
 */
using System.Collections.Generic;
using System.Windows.Forms;

public class CTab
{
    public string name;
    public int CN;
    public int RW;
    public int PK;
    public int xo;
    public int yo;
    public int xs;
    public int ys;
    public List<string> colm;
    public List<string> ctyp;
    public List<string> cmax;
    public List<int> cset;
    public List<int> cpks;
    public List<bool> bifk;

    //

    public static string[] CTYP = new string[] { "UNKNOWN", "latin1", "UNICODE", "CHAR_CS" };

    // ----------------------------- constructor

    public CTab()
    {
        name = "";
        CN = 0;
        RW = 0;
        // PK starts at -1 while the other integers start at 0. xs and ys are not set and keep
        // their default of 0.
        PK = -1;
        xo = 0;
        yo = 0;

        colm = new List<string>();
        ctyp = new List<string>();
        cmax = new List<string>();
        cset = new List<int>();
        cpks = new List<int>();
        bifk = new List<bool>();

    } // end constructor

} // end CTab
