/*
 * Places a set of tables on a grid and writes them as an SVG diagram, with coloured connectors
 * between lines of different tables. The caller fills ctab with tables and ccns with connections.
 * set_size then picks the canvas width XS and height YS, set_tabs flows the tables into rows
 * within XS and stores each position on its table, and draw_svg reads those sizes and positions to
 * write the file. Both layout steps share the origin XO, YO and the grid XG, YG. The optional
 * writer lp receives progress and failure messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

public class CTSM
{
  // Color -----------------------------------------------------------------------------------
  private static List<string> bcol = new List<string>();  // background color
  /// <summary>
  /// Both colour lists are static, and the constructor appends to them on every instance, so they
  /// grow with repeats. Because entries always come in the same order, bcol[0..2] and ccol[t % 12]
  /// still resolve to the first set.
  /// </summary>
  private static List<string> ccol = new List<string>();  // connector color
  /// <summary>
  /// Optional log; every write to it checks for null first, so null turns logging off.
  /// </summary>
  private StreamWriter lp;

  public string name;
  public int    XO;  // x origine
  public int    YO;  // y origine
  /// <summary>
  /// Grid step: row spacing, the canvas size and the background lines all follow XG and YG, which
  /// are both 20 after construction.
  /// </summary>
  public int    XG;  // xy grid size
  public int    YG;
  /// <summary>
  /// Canvas width and height used in the svg element; set_size computes them, and set_tabs wraps
  /// the tables at XS.
  /// </summary>
  public int    XS;  // x size
  public int    YS;  // y size
  public bool   bgrd; // true if background grid
  public bool   bvrb; // 1 if viewing rowbounds

  /// <summary>
  /// Entries with btab set are drawn as connectors from ctab[jtab] to ctab[itab].
  /// </summary>
  public List<Cons> ccns = new List<Cons> ();  // connections
  public List<CTab> ctab = new List<CTab> ();  // tables

  public CTSM (StreamWriter fp)
  {
    lp = fp;
    bcol.Add("#ffffee");
    bcol.Add("#ffffcc");
    bcol.Add("#e0e0e0");
    bgrd = false;
    bvrb = false;
    ccol.Add("#ffcc00");
    ccol.Add("#ff9900");
    ccol.Add("#ff6600");
    ccol.Add("#ff3300");
    ccol.Add("#ff0000");
    ccol.Add("#cc0000");
    ccol.Add("#990000");
    ccol.Add("#660000");
    ccol.Add("#0000ff");
    ccol.Add("#0000cc");
    ccol.Add("#000099");
    ccol.Add("#000066");
    XG = 20;
    YG = 20;
    XO = XG;
    YO = YG;
    XS = XO;
    YS = YO;
    if (lp != null)
    {
      lp.WriteLine ("CTSM ()");
      lp.Flush();
    }
  }

  public void set_size ()
  // set size from all tables
  {
    int  i,k;
    // With no tables, only the rounding below runs, on whatever XS and YS already hold.
    if (ctab.Count > 0)
    {
      // The first guess for tables per row is the count divided by the floor of its square root,
      // so 5 tables give wn 2 and k 2.
      int wn = (int) Math.Sqrt ((double) ctab.Count);
      if (wn > 0) k = ctab.Count / wn; else k = 0;

      // Each pass makes a row as wide as the first k tables, then flows all tables left to right,
      // wrapping when the next one would pass XS, to find the height. k grows until the canvas is
      // at least as wide as it is tall, or k passes the count.
      do
      {
        XS = XO;
        YS = YO;
        for (i = 0; i < k; i++)
        {
          XS += ctab[i].xs + XG;
        }
        int ys = 0, xo = XO, yo = YO;  // xo, yo origin, ys y size
        for (i = 0; i < ctab.Count; i++)
        {
          if (xo + ctab[i].xs + XG > XS)
          {
            xo = XO;
            yo += ys + YG;
            ys = 0;
          }
          xo += ctab[i].xs + XG;
          if (ys < ctab[i].ys) ys = ctab[i].ys;
        }
        YS = yo + ys + YG;
        k++;
      } while (XS < YS && k <= ctab.Count);
    }
    // Rounds up to the next grid multiple and always adds at least one cell. With five tables of
    // 100 by 80 and XO, XG 20, k 2 gives XS 260 and YS 320; k 3 gives 380 and 220, which round to
    // 400 and 240.
    XS = (XS / XG + 1) * XG;
    YS = (YS / YG + 1) * YG;
  }  // CTSM::set_size

  public int get_tidx (string name)
  {
    for (int i = 0; i < ctab.Count; i++)
    {
      // String.Compare is case-sensitive and culture-aware; the first matching table wins, and -1
      // means none matched.
      if (String.Compare (ctab[i].name, name) == 0) return i;
    }
    return -1;
  }

  public int get_cidx (int j, string name)
  {
    // j has to be a valid table index, for example one from get_tidx; only the column is searched.
    for (int i = 0; i < ctab[j].colm.Count; i++)
    {
      if (String.Compare (ctab[j].colm[i], name) == 0) return i;
    }
    return -1;
  }

  public string get_colm (int j, int i)
  {
    // A column index out of range, including -1 from get_cidx, gives an empty string; j is not
    // checked.
    if (i >= 0 && i < ctab[j].colm.Count) return ctab[j].colm[i]; else return "";
  }

  public void set_tabs ()
  {
    int  i;
    int  c = 0;     // columns
    int  r = 0;     // rows
    int  xx = 0;    // x maximum
    int  x, y;

    try
    {
      int yr = 0;
      x = XO;
      y = YO;

      // Uses the same wrap test as set_size, so XS has to be set first. Each table gets its place
      // CN in its row, its row RW, and its top-left corner xo, yo.
      for (i = 0; i < ctab.Count; i++)
      {
        int xs = ctab[i].xs;
        int ys = ctab[i].ys;
        if (x + ctab[i].xs + XG > XS)
        {
          x = XO;
          // A row advances by the tallest table so far, rounded down to the grid, plus one grid
          // step; a tallest height of 85 with YG 20 moves y by 100.
          y = y + (yr / YG) * YG + YG;  // in YG steps
          yr = 0;
          c = 0;
          r++;
        }
        ctab[i].CN = c;
        ctab[i].RW = r;
        ctab[i].xo = x;
        ctab[i].yo = y;
        if (xx < xs) xx = xs;
        if (yr < ys) yr = ys;
        c++;
        x += xs + XG;
      }
    }
    catch (Exception e)
    {
      // A failure is shown in a message box and logged with date and time; positions already
      // assigned are kept.
      MessageBox.Show (e.Message);
      if (lp != null)
      {
        lp.WriteLine ("{0} {1} CTSM::set_tabs () failed: {2}", DateTime.Now.ToString ("yyyy-MM-dd"), DateTime.Now.ToString ("HH:mm:ss"), e.Message);
        lp.Flush();
      }
    }
  }  // CTSM::set_tabs

  public void draw_svg (string file)
  {
    StreamWriter sw = null;
    int   i, j, n, ln;
    int   m, rn;
    int   t;
    int   pt;
    int   xo, yo, xs, ys, o, p, q, r;
    int   ptyp = 0;
    int   aw;
    int   xx, yy;
    string cnam;

    // aw is the horizontal gap between a connector and a table's left edge, and ln is the vertical
    // step per table line.
    aw = 10;
    ln = 10;

    try
    {
      using (sw = new StreamWriter(file))
      {
        sw.WriteLine ("<?xml version='1.0' standalone='no'?>");
        sw.WriteLine ("<svg width='{0}' height='{1}' version='1.1' xmlns='http://www.w3.org/2000/svg'>", XS, YS);
        sw.WriteLine();

        // With bgrd set, draws the right and bottom border, then a vertical line every XG and a
        // horizontal one every YG, all in the light grey bcol[2].
        if (bgrd)
        {
          o = 0;
          p = 0;
          sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", XS, p,  XS, YS, bcol[2]);  // x grid
          sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", o,  YS, XS, YS, bcol[2]);  // y grid

          p = 0;
          rn = YS;
          for (o = 0; o < XS; o += XG)  // x grid
          {
            sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", o, p, o, rn, bcol[2]);
          }
          o = 0;
          rn = XS;
          for (p = 0; p < YS; p += YG)  // y grid
          {
            sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", o, p, rn, p, bcol[2]);
          }
        }

        n = ctab.Count;
        pt = 0;
        i = 0;
        // Connectors are written before the tables, so the table boxes drawn later paint over
        // their ends.
        while (i < ccns.Count)
        {
          if (ccns[i].btab)
          {
            // The connector colour follows the index of ctab[itab], cycling through the first
            // twelve ccol entries.
            t  = ccns[i].itab;  // color of connector
            o  = ctab[ccns[i].jtab].xo;
            // A connector starts at the left edge of ctab[jtab] at line ipos and ends at the left
            // edge of ctab[itab] at line rpos; for yo 20 and ipos 0, the start y is 20 + 10 + 2 =
            // 32.
            p  = ctab[ccns[i].jtab].yo + (ccns[i].ipos + 1) * ln + 2;
            q  = ctab[ccns[i].itab].xo;
            r  = ctab[ccns[i].itab].yo + (ccns[i].rpos + 2) * ln + 2;

            if (lp != null) lp.WriteLine ("Name of Table: " + i.ToString() + " " + ccns[i].ntab);
            // When both ends share one left x, the route is a three-segment bracket: out left,
            // vertical, back right. Otherwise it has five segments.
            if (o == q) ptyp = 0;
            else ptyp = 1;

            if (ptyp == 0)
            {
              xo = o;
              yo = p;
              // pt counts connectors drawn so far and moves each new vertical run 3 units further
              // left, so the third connector runs 16 left of its start.
              m = xo - pt * 3 - aw;
              n = yo;
              sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);
              xo = m;
              n = r;
              sw.WriteLine("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);
              m = q;
              yo = n;
              sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);
              sw.Flush();
            }
            if (ptyp == 1)
            {
              xo = o;
              yo = p;
              m = xo - pt * 3 - aw;
              n = yo;
              sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);

              xo = m;
              yo = n;
              // The horizontal run sits above the end line, raised by ipos + 3 lines plus 3 units
              // for each row place CN of ctab[itab]; for r 62, ipos 1 and CN 2 it is 62 - 40 - 6 =
              // 16.
              n = r - (ccns[i].ipos + 3) * ln-ctab[t].CN * 3;
              if (n < 0)
              {
                if (lp != null)
                {
                  lp.WriteLine ("CTSM ptyp = 1 ys = " + n);
                  lp.Flush();
                }
                // A negative height is logged and replaced by 3 units per connector index.
                n = i * 3;
              }
              sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);

              xo = m;
              yo = n;
              // Runs across at that height to aw plus the pt offset left of the end table, then
              // vertically to line r, then right into its edge.
              m = q - aw - pt * 3;
              sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);

              xo = m;
              n = r;
              sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);
              m = q;
              yo = n;
              sw.WriteLine ("  <line x1='{0}' y1='{1}' x2='{2}' y2='{3}' style='stroke:{4}; stroke-width:1' />", xo, yo, m, n, ccol[t % 12]);
              sw.Flush();
            }
            pt++;
          }
          i++;
        }
        sw.WriteLine();
        i = 0;
        while (i < ctab.Count)
        {
          xo = ctab[i].xo;
          yo = ctab[i].yo;
          m  = ctab[i].xs;
          n  = ctab[i].ys;
          // Tables with a PK of 0 or more get the fill bcol[1]; the others get bcol[0].
          if (ctab[i].PK >= 0)
            sw.WriteLine ("  <rect x='{0}' y='{1}' rx='2' ry='2' width='{2}' height='{3}' fill='{4}' opacity='.9' stroke='#996666' stroke-width='1'/>", xo, yo, m, n, bcol[1]);
          else
            sw.WriteLine ("  <rect x='{0}' y='{1}' rx='2' ry='2' width='{2}' height='{3}' fill='{4}' opacity='.9' stroke='#996666' stroke-width='1'/>", xo, yo, m, n, bcol[0]);

          xx = xo + 4;
          // The title baseline is 14 below the top; yy then moves 2 more and ln per column, so
          // column n sits at yo + 26 + 10n.
          yy = yo + 14;
          sw.WriteLine ("  <text x='{0}' y='{1}' fill='black' font-family='sans-serif' font-size='9pt'>{2}</text>", xx, yy, ctab[i].name);
          yy++;
          yy++;
          n = 0;
          while (n < ctab[i].colm.Count)
          {
            xx = xo+8;
            yy += ln;
            t = ctab[i].cpks.Count;
            j = 0;
            // The suffixes go on a copy of the column name; the stored names stay as they are.
            cnam = ctab[i].colm[n];
            // Each cpks entry equal to n appends one ' [PK]', so a repeated index repeats the
            // suffix.
            while (j < t)
            {
              if (ctab[i].cpks[j] == n) cnam += " [PK]";
              j++;
            }
            // The PK column gets a small triangle left of its name, and only other columns can get
            // ' (fk)'; bifk needs an entry for every column.
            if (ctab[i].PK == n)
            {
              sw.WriteLine ("  <polygon points='{0},{1},{2},{3},{4},{5}' />", xx-16, yy-10, xx-8, yy-4, xx-16, yy+2);
            }
            else if (ctab[i].bifk[n])
            {
              cnam += " (fk)";
            }
            sw.WriteLine ("  <text x='{0}' y='{1}' fill='blue'  font-family='sans-serif' font-size='8pt'>{2}</text>", xx, yy, cnam);
            sw.Flush();
            n++;
          }
          sw.WriteLine();
          i++;
        }

        // Links to _Constraints.htm and _Tables.htm sit 60 units in from the right edge, 24 and 6
        // above the bottom.
        sw.WriteLine ("  <a href='_Constraints.htm'><text x='{0}' y='{1}' fill='blue' font-family='sans-serif' font-size='8pt' text-decoration='underline'>Constraints</text></a>", XS - 60, YS - 24);
        sw.WriteLine ("  <a href='_Tables.htm'>     <text x='{0}' y='{1}' fill='blue' font-family='sans-serif' font-size='8pt' text-decoration='underline'>Tables</text></a>", XS - 60, YS - 6);

        sw.WriteLine ("</svg>");
        sw.WriteLine();
      }
    }
    catch (Exception e)
    {
      MessageBox.Show (e.Message);
      if (lp != null)
      {
        lp.WriteLine ("{0} {1} CTSM::draw_svg () failed: {2}", DateTime.Now.ToString ("yyyy-MM-dd"), DateTime.Now.ToString ("HH:mm:ss"), e.Message);
        lp.Flush();
      }
    }
  }  // CTSM::draw_svg

  public void clear ()
  {
    // Empties each table's column lists before dropping the tables; ccns is left as it is.
    for (int i = 0; i < ctab.Count; i++)
    {
      ctab[i].colm.Clear();
      ctab[i].ctyp.Clear();
      ctab[i].cmax.Clear();
    }
    ctab.Clear();
  }  // CTSM::clear

  ~CTSM ()
  {
    // At exit the log's file stream may be closed before this finalizer runs: then nothing is written.
    if (lp != null && lp.BaseStream != null && lp.BaseStream.CanWrite)
    {
      lp.WriteLine ("~CTSM ()");
      lp.Flush();
    }    
  }  // CTSM::~CTSM
}  // CTSM
