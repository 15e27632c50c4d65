// Stand-in for Windows' REG.EXE, for sqlrepo's File menu under Mono. It does two calls on the
// registry that Mono keeps (HKCU under $HOME/.mono/registry), strings and DWORDs only:
//   REG EXPORT "HKCU\key" "file.reg" /y   writes the key and its subkeys in the .reg text format
//   REG IMPORT "file.reg"                 writes the keys and values of such a file back
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

public class REG
{
    // ---- get_skey: the key below HKCU (the program's settings live there alone)

    static string get_skey(string path)
    {
        int i = path.IndexOf('\\');
        string name = path.Substring(0, i < 0 ? path.Length : i).ToUpper();
        if(name != "HKCU" && name != "HKEY_CURRENT_USER") throw new ArgumentException("Invalid key name: " + path);
        return i < 0 ? "" : path.Substring(i + 1);
    }

    // ---- put_key

    static void put_key(TextWriter fp, RegistryKey rkey, string name)
    {
        fp.WriteLine("[" + name + "]");
        foreach(string v in rkey.GetValueNames()) {
            object o = rkey.GetValue(v);
            string s = "\"" + v.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            if(rkey.GetValueKind(v) == RegistryValueKind.DWord) fp.WriteLine(s + "=dword:" + ((int)o).ToString("x8"));
            else fp.WriteLine(s + "=\"" + o.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
        }
        fp.WriteLine();
        foreach(string k in rkey.GetSubKeyNames()) {
            using(RegistryKey skey = rkey.OpenSubKey(k)) put_key(fp, skey, name + "\\" + k);
        }
    }

    // ---- get_str: reads a quoted string at p, returns the index after it

    static int get_str(string line, int p, out string s)
    {
        StringBuilder sb = new StringBuilder();
        for(p++; p < line.Length && line[p] != '"'; p++) {
            if(line[p] == '\\') p++;
            sb.Append(line[p]);
        }
        s = sb.ToString();
        return p + 1;
    }

    // ---- do_import

    static void do_import(string file)
    {
        RegistryKey rkey = null;
        string name, sval;
        foreach(string text in File.ReadAllLines(file)) {
            string line = text.Trim();
            if(line.StartsWith("[") && line.EndsWith("]")) {
                if(rkey != null) rkey.Close();
                rkey = Registry.CurrentUser.CreateSubKey(get_skey(line.Substring(1, line.Length - 2)));
                continue;
            }
            if(rkey == null || !line.StartsWith("\"")) continue;
            line = line.Substring(get_str(line, 0, out name) + 1);
            if(line.StartsWith("dword:")) rkey.SetValue(name, Convert.ToInt32(line.Substring(6), 16), RegistryValueKind.DWord);
            else {
                get_str(line, 0, out sval);
                rkey.SetValue(name, sval, RegistryValueKind.String);
            }
        }
        if(rkey != null) rkey.Close();
    }

    // ---- Main

    public static int Main(string[] args)
    {
        try {
            string verb = args.Length > 0 ? args[0].ToUpper() : "";
            if(verb == "EXPORT" && args.Length > 2) {
                string skey = get_skey(args[1]);
                using(RegistryKey rkey = Registry.CurrentUser.OpenSubKey(skey)) {
                    if(rkey == null) throw new ArgumentException("The system was unable to find the specified registry key or value.");
                    using(StreamWriter fp = new StreamWriter(args[2], false, Encoding.Unicode)) {
                        fp.WriteLine("Windows Registry Editor Version 5.00");
                        fp.WriteLine();
                        put_key(fp, rkey, "HKEY_CURRENT_USER" + (skey.Length > 0 ? "\\" + skey : ""));
                    }
                }
            } else if(verb == "IMPORT" && args.Length > 1) do_import(args[1]);
            else {
                Console.Error.WriteLine("REG EXPORT KeyName FileName [/y] | REG IMPORT FileName");
                return 1;
            }
            Console.WriteLine("The operation completed successfully.");
            return 0;
        } catch(Exception e) {
            Console.Error.WriteLine("ERROR: " + e.Message);
            return 1;
        }
    }
}
