/*
 * Writes an HTML page piece by piece to the StreamWriter held in fp, which the caller opens and
 * assigns. Each method appends one fragment at the current position, so the page takes shape from
 * the order of the calls. htm_top opens html and body and htm_end closes them, and headings,
 * lists, tables and forms go in between. htm_css alone writes the separate file base.css through
 * its own writer. Most methods catch any exception and print it to the console so writing can go
 * on; fp is flushed by tab_col, tab_end and htm_end but is never closed here.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class CHTM
{
  /// <summary>
  /// This is the target of every writer except htm_css. It stays null until the caller assigns an
  /// open writer. While it is null, each call throws, and the catch prints the error to the
  /// console; tab_end has no catch and lets it escape.
  /// </summary>
  public StreamWriter fp = null;

  public CHTM()
  {
    Console.WriteLine("CHTM ()");
  }  // CHTM

  //---------------------------------------------------------------------------
  public void htm_css()
  {
    // Uses its own local writer, independent of fp, and creates base.css in the current working
    // directory, overwriting any existing file.
    StreamWriter fp = new StreamWriter("base.css");
    try
    {
      fp.WriteLine("/* base.css */");
      fp.WriteLine();
      fp.WriteLine("body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 80%;}");
      fp.WriteLine (" .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");
      fp.WriteLine (" .h3 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");
      fp.WriteLine (" .h4 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");
      fp.WriteLine("  th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
      fp.WriteLine("  td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
      fp.Close();
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_css () " + e.Message);
    }
  }
  //---------------------------------------------------------------------------
  public void htm_sty()
  {
    try
    {
      // Embeds the rules in the page itself; h2, h3 and h4 are the classes that htm_tag and
      // htm_stg put on their heading divs.
      fp.WriteLine("<style>");
      fp.WriteLine("<!--");
      fp.WriteLine("  body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
      fp.WriteLine ("   .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");
      fp.WriteLine ("   .h3 {color:#3333cc; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");
      fp.WriteLine ("   .h4 {color:#3333cc; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");
      fp.WriteLine("    th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
      fp.WriteLine("    td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
      fp.WriteLine("-->");
      fp.WriteLine("</style>");
      fp.WriteLine("");
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_sty () " + e.Message);
    }
  }

  //---------------------------------------------------------------------------
  public void htm_stz()
  {
    try
    {
      // Same rules as htm_sty, except that body text is 80% instead of 60% and the h3 and h4
      // headings are grey instead of blue, matching base.css.
      fp.WriteLine("<style>");
      fp.WriteLine("<!--");
      fp.WriteLine("  body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 80%;}");
      fp.WriteLine ("   .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");
      fp.WriteLine ("   .h3 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");
      fp.WriteLine ("   .h4 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");
      fp.WriteLine("    th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
      fp.WriteLine("    td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
      fp.WriteLine("-->");
      fp.WriteLine("</style>");
      fp.WriteLine("");
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_sty () " + e.Message);
    }
  }

  //---------------------------------------------------------------------------
  public void htm_top()
  {
    try
    {
      // The charset meta line is written ahead of the html element; the html and body opened here
      // are closed by htm_end.
      fp.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=UTF-8'>");
      fp.WriteLine("");
      fp.WriteLine("<html>");
      fp.WriteLine("<body>");
      fp.WriteLine("");
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_top () " + e.Message);
    }
  }  // CHTM::htm_top

  //---------------------------------------------------------------------------
  public void htm_tit (string s)
  {
    try
    {
      // The title goes in verbatim, so characters such as < or & in s reach the page as markup.
      fp.WriteLine("<head><title>"+s+"</title></head>");
      fp.WriteLine("");
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_tit () " + e.Message);
    }
  }  // CHTM::htm_tit

  //---------------------------------------------------------------------------
  public void htm_lnk (string u, string s)
  {
    try
    {
      // u becomes the href and s the link text, both unescaped; a blank line follows.
      fp.WriteLine("<a href= '{0}'>{1}</a>", u, s);
      fp.WriteLine();
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_lnk () " + e.Message);
    }
  }  // CHTM::htm_lnk

  //---------------------------------------------------------------------------
  public void htm_img (string s, string a)
  {
    try
    {
      // s is the image source and a is its alt text, each inside single quotes.
      fp.WriteLine("<img src='{0}' alt='{1}'/>", s, a);
      fp.WriteLine("");
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_tag () " + e.Message);
    }
  }  // CHTM::htm_img

  //---------------------------------------------------------------------------
  public void htm_tag (string s, int i)
{
  try
  {
    // i picks the wrapper: 0 puts a line break after s, 1 starts a paragraph, 2 to 4 give a
    // heading div of class h2 to h4, and 5 wraps s in code. Any other i writes nothing for s, only
    // the blank line below.
    switch (i)
    {
      case 0: //"<br>"
      fp.WriteLine ("{0}<br>", s);
        break;
      case 1: //"<p>"
      fp.WriteLine ("<p>{0}", s);
      break;
      case 2: //"<h2>"
        fp.WriteLine ("<div class='h2'>{0}</div>", s);
        break;
      case 3: //"<h3>"
        fp.WriteLine ("<div class='h3'>{0}</div>", s);
        break;
      case 4: //"<h4>"
        fp.WriteLine ("<div class='h4'>{0}</div>", s);
        break;
      case 5: //"<code>"
        fp.WriteLine ("<code>{0}</code>", s);
        break;
    }
    fp.WriteLine("");
  }
  catch (Exception e)
  {
    Console.WriteLine("CHTM::htm_tag () " + e.Message);
  }
}  // CHTM::htm_tag

  //---------------------------------------------------------------------------
  public void htm_stg (string l, string s, int i)
{
  try
  {
    // Other heading levels write only the blank line.
    switch (i)
    {
      case 2:
        // An empty named anchor comes before the heading so a link to '#' plus l jumps here; for
        // example, l 'Orders' with i 3 gives an anchor named Orders followed by an h3 div.
        fp.WriteLine ("<a name='{0}'></a><div class='h2'>{1}</div>", l, s); break;
      case 3:
        fp.WriteLine ("<a name='{0}'></a><div class='h3'>{1}</div>", l, s); break;
      case 4:
        fp.WriteLine ("<a name='{0}'></a><div class='h4'>{1}</div>", l, s); break;
    }
    fp.WriteLine("");
  }
  catch (Exception e)
  {
    Console.WriteLine("CHTM::htm_stg () " + e.Message);
  }
}  // CHTM::htm_stg

  //---------------------------------------------------------------------------
  public void htm_lst (string s, int i)
{
  try
  {
    // One call per list line: 0 or 1 opens an ordered or unordered list, 2 adds a plain item, and
    // 3 or 4 closes them again. The caller has to pair each open with the matching close.
    switch (i)
    {
      case 0:
        fp.WriteLine("<ol>");
        break;
      case 1:
        fp.WriteLine("<ul>");
        break;
      case 2:
        fp.WriteLine("  <li>{0}</li>", s);
        break;
      case 3:
        fp.WriteLine("</ol>");
        fp.WriteLine("");
      break;
      case 4:
        fp.WriteLine("</ul>");
        fp.WriteLine("");
        break;
      case 5:
        // A link item to a page named after the entry; s 'Orders' gives href 'Orders.htm' with the
        // text Orders. Case 6 does the same with .php.
        fp.WriteLine("  <li><a href= '{0}'>{1}</a></li>", s+".htm", s);
        break;
      case 6:
        fp.WriteLine("  <li><a href= '{0}'>{1}</a></li>", s+".php", s);
        break;
      }
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_lst () " + e.Message);
    }
  }  // CHTM::htm_lst()

  //---------------------------------------------------------------------------
  public void htm_tab()
  {
    try
    {
      // Opens the table only; tab_col and tab_row add the rows and tab_end closes it.
      fp.WriteLine("<table border=1 cellspacing=0 cellpadding=3 style='border-collapse: collapse' bordercolor='#808080'>");
    }
    catch (Exception e)
    {
      Console.WriteLine("CHTM::htm_tab () " + e.Message);
    }
  }  // CHTM::htm_tab

  //---------------------------------------------------------------------------
  public void tab_col (string col, int typ)
{
  // Stays as two empty strings when typ is neither 0 nor 1, which gives a header row of two empty
  // cells.
  string[] items = { "", "" };
  string tag;
  string wd;

  try
  {
    fp.WriteLine("<tr>");
    // 'Name|Type' with typ 0 gives two header cells, Name and Type. An empty field between two
    // separators still gives an empty cell.
    if (typ == 0) items = col.Split('|');   // separator | 
    if (typ == 1) items = col.Split('\t');  // separator TAB
    foreach (string s in items)
    {
      wd = s;
      tag = "  <th bgcolor='#e0e0e0'>" + wd + "</th>";
      fp.WriteLine(tag);
    }
    fp.WriteLine("</tr>");
    // Pushes the header row to the file at once. Data rows from tab_row are flushed only by a
    // later tab_col, tab_end or htm_end.
    fp.Flush();
  }
  catch (Exception e)
  {
    Console.WriteLine("CHTM::tab_typ () " + e.Message);
  }
}  // CHTM::tab_col

  //---------------------------------------------------------------------------
  public void tab_col (List<string> col)
  {
    try
    {
      fp.WriteLine ("<tr>");
      foreach (string s in col)
      {
        fp.WriteLine ("  <th bgcolor='#e0e0e0'>" + s + "</th>");
      }
      fp.WriteLine ("</tr>");
      fp.Flush ();
    }
    catch (Exception e)
    {
      Console.WriteLine ("CHTM::tab_col () " + e.Message);
    }
  }  // CHTM::tab_col

  //---------------------------------------------------------------------------
  public void tab_row (string row, int typ)
  {
    // As in tab_col, a typ other than 0 or 1 writes a row of two empty cells.
    string[] items = { "", "" };
    string wd;

    try
    {
      if (typ == 0) items = row.Split('|');   // separator | 
      if (typ == 1) items = row.Split('\t');  // separator TAB
      fp.WriteLine ("<tr>");
      foreach (string s in items)
      {
        wd = s;
        fp.WriteLine ("  <td>" + wd + "</td>");
      }
      fp.WriteLine ("</tr>");
    }
    catch (Exception e)
    {
      Console.WriteLine ("CHTM::tab_row () " + e.Message);
    }
  }  // CHTM::tab_row

  //---------------------------------------------------------------------------
  public void tab_row (List<string> row)
  {
    try
    {
      // One cell for each list element, in list order, with no flush.
      fp.WriteLine ("<tr>");
      foreach (string s in row)
      {
        fp.WriteLine ("  <td>" + s + "</td>");
      }
      fp.WriteLine ("</tr>");
    }
    catch (Exception e)
    {
      Console.WriteLine ("CHTM::tab_row () " + e.Message);
    }
  }  // CHTM::tab_row

  //---------------------------------------------------------------------------
  public void tab_end ()
{
  // Unlike the other writers this has no try block, so a null fp or a failed write throws to the
  // caller.
  fp.WriteLine("</table>");
  fp.WriteLine("");
  fp.Flush();
}  // CHTM::tab_end

//---------------------------------------------------------------------------
  public void htm_frm (string text, char[] c)
{
  string[] items;
  string tag, fus;
  // ml starts at 4, so labels are padded to at least four characters even when every name is
  // shorter.
  int  ml = 4;

  try
  {
    fp.WriteLine("<form method='post'>");
    // Each piece split off on any character in c becomes one field, and serves both as its visible
    // label and as the input's name.
    items = text.Split(c);

    // Get maximum length
    foreach(string s in items)
    {
      if (s.Length > ml) ml = s.Length;
    }

    // Pad to max-length
    foreach(string s in items)
    {
      // For text 'id,name' with c {','}, ml stays 4, so the lines begin 'id  : ' and 'name: ',
      // followed by inputs named id and name.
      fus = s;
      while (fus.Length < ml) fus = fus + " ";
      tag = "  " + fus + ": <input type='text' name='" + s + "' size='10'>";
      fp.WriteLine(tag);
    }
    // The submit button is indented by ml spaces plus two, so in the written text it lines up with
    // the inputs that follow each label's ': '.
    fus = "";
    while (fus.Length < ml) fus = fus + " ";
    fp.WriteLine("  " + fus + "  <input type='submit' value='Find'>");
    fp.WriteLine("</form>");
    fp.WriteLine();
  }
  catch (Exception e)
  {
    Console.WriteLine("CHTM::frm_typ () " + e.Message);
  }
}  // CHTM::htm_frm

  //---------------------------------------------------------------------------
  public void htm_fld(string text, string name)
  {
    try
    {
      // A single labelled field of width 100 with a Find button; unlike htm_frm, no blank line
      // follows the form.
      fp.WriteLine ("<form method='post'>");
      fp.WriteLine ("  " + text + ":");
      fp.WriteLine ("  <input type='text' name='" + name + "' size='100'>");
      fp.WriteLine ("  <input type='submit' value='Find'>");
      fp.WriteLine ("</form>");
    }
    catch (Exception e)
    {
      Console.WriteLine ("CHTM::htm_fld () " + e.Message);
    }
  }  // CHTM::htm_fld
  //---------------------------------------------------------------------------
  public void htm_end ()
{
  try
  {
    // Closes the body and html opened by htm_top and flushes; fp itself stays open for the caller.
    fp.WriteLine("</body>");
    fp.WriteLine("</html>");
    fp.Flush();
  }
  catch (Exception e)
  {
    Console.WriteLine("CHTM::htm_end () " + e.Message);
  }
}  // CHTM::htm_end

  ~CHTM()
  {
    // Runs only when the garbage collector finalizes the object, so when this console line appears
    // is not fixed.
    Console.WriteLine("~CHTM ()");
  }  // CHTM
}  // CHTM
