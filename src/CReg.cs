/*
 * Reads, writes, creates, deletes and lists Windows registry keys and values under one base key,
 * chosen by the hive number given to the constructor. Each method catches its own exceptions,
 * prints them to the console and returns a fallback value instead of throwing. get_dval, get_sval
 * and del_rval share SKEY: each call closes the key the previous call left open, so the last key
 * opened stays open until another such call. Subkey names found by enm_skey go into the static
 * sarr list, which all instances share.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

public class CReg
{
    // static instance only
    public static List<string> sarr = new List<string>();

    // non-static members
    public short hive;
    /// <summary>
    /// Set only by enm_skey, from the same hive mapping the constructor uses for RKEY.
    /// </summary>
    public RegistryKey ROOT;
    public RegistryKey RKEY;
    public RegistryKey SKEY;
    public RegistryKey TKEY;
    public String rval;

    // -------------------------------- constructor

    public CReg(short h)
    {
        // Hive 0, 1 and 2 map to LocalMachine, Users and CurrentUser. Any other value leaves RKEY
        // and ROOT null, so every later call fails inside its try block and only prints the error.
        hive = h;
        if (hive == 0) RKEY = Registry.LocalMachine;
        if (hive == 1) RKEY = Registry.Users; 
        if (hive == 2) RKEY = Registry.CurrentUser;
    }

    // -------------------------------- new_skey

    public void new_skey(string skey)
    {
        try 
        {
            // CreateSubKey opens the key when it already exists, so repeating a call leaves the
            // registry as it was.
            RKEY.CreateSubKey(skey);
        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::new_skey () " + e1.Message);
        }

    }

    // -------------------------------- del_skey

    public void del_skey(string skey)
    {
        try 
        {
            // Removes the key together with all its subkeys. A path that does not exist throws
            // ArgumentException, which is caught and printed.
            RKEY.DeleteSubKeyTree(skey);
        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::del_skey () " + e1.Message);
        }

    }

    // -------------------------------- del_rval

    public void del_rval(string skey, string rval)
    {
        try
        {
            // Closing the key an earlier get or delete call left open, before reopening, keeps at
            // most one SKEY handle alive.
            if (SKEY != null) SKEY.Close();
            // Opened writable because DeleteValue needs write access; a missing key returns
            // silently.
            SKEY = RKEY.OpenSubKey(skey, true);
            if (SKEY == null) return;

            // A value name that does not exist throws ArgumentException, which is caught and
            // printed below.
            SKEY.DeleteValue(rval);
        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::del_rval () " + skey + " " + rval + " " + e1.Message);
        }

    }

    // -------------------------------- enm_skey

    public void enm_skey(string skey)
    {
        // ROOT is derived again from hive on each call, using the same mapping as RKEY in the
        // constructor.
        if (hive == 0) ROOT = Registry.LocalMachine;
        if (hive == 1) ROOT = Registry.Users;
        if (hive == 2) ROOT = Registry.CurrentUser;

        try
        {
            TKEY = ROOT.OpenSubKey(skey);
            if (TKEY == null) return;

            // Only direct children are returned: for a key holding A and A\B, only A is added to
            // sarr.
            String[] ks = TKEY.GetSubKeyNames();

            foreach (String s in ks)
            {
                sarr.Add(s);
            }
            TKEY.Close();

        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::enm_skey () " + skey + " " + e1.Message);
        }

    } 

    // -------------------------------- get_dval

    public int get_dval(string skey, string rvar)
    {
        try
        {
            if (SKEY != null) SKEY.Close();
            // Opened read-only. A missing key or value gives -1, the same result as a stored DWORD
            // of 0xFFFFFFFF read back as int.
            SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return -1;
            if (SKEY.GetValue(rvar,null) == null) return -1;
            // A value of another kind, such as a string, fails the int cast; the
            // InvalidCastException is printed and -1 is returned.
            return (int) SKEY.GetValue(rvar);
        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::get_dval () " + skey + " " + rvar + " " + e1.Message);
        }

        return -1;

    }

    // -------------------------------- get_sval

    public string get_sval(string skey, string rvar)
    {
        try
        {
            if (SKEY != null) SKEY.Close();
            SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return "";
            if (SKEY.GetValue(rvar, null) == null) return "";
            // A missing key or value gives an empty string here, while any exception gives null
            // below. For example, reading a DWORD value fails the string cast and returns null.
            return (string) SKEY.GetValue(rvar, "");
        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::get_sval () " + skey + " " + rvar + " " + e1.Message);
        }

        return null;

    }

    // -------------------------------- set_dval

    public void set_dval(string skey, string rvar, uint dwrd)
    {
        try
        {
            // CreateSubKey creates any missing part of the path and returns the key writable, so
            // both setters can write to keys that did not exist yet.
            RegistryKey mkey = RKEY.CreateSubKey(skey);
            if (mkey == null) return;

            // The uint is stored bit for bit as a DWORD. get_dval reads it back as int, so values
            // above int.MaxValue come back negative.
            mkey.SetValue(rvar, unchecked((int)dwrd), RegistryValueKind.DWord);
            mkey.Close();
        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::set_dval () " + skey + " " + rvar + " " + dwrd + " " + e1.Message);
        }

    }

    // -------------------------------- set_sval

    public void set_sval(string skey, string rvar, string rstr)
    {
        try
        {
            RegistryKey mkey = RKEY.CreateSubKey(skey);
            if (mkey == null) return;

            // Stored as REG_SZ. A null rstr makes SetValue throw, and the exception is printed.
            mkey.SetValue(rvar, rstr, RegistryValueKind.String);
            mkey.Close();
        }

        catch(Exception e1) 
        {
            Console.WriteLine("CReg::set_sval () " + skey + " " + rvar + " " + rstr + " " + e1.Message);
        }

    }

//---------------------------------------------- end
}
