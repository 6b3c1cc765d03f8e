// Stand-in for the property list serializer script: reads and writes plist files into Hashtables through the plist-cil package.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using Claunia.PropertyList;
using UnityEngine;

public static class PropertyListSerializer
{
    // Writes the table as an XML plist; false when it cannot be written.
    public static bool SavePlistToFile(string path, Hashtable plist)
    {
        try
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            PropertyListParser.SaveAsXml(ToPlist(plist), new FileInfo(path));
            return true;
        }
        catch (Exception) { return false; }
    }

    // Adds the file's top-level entries to the table; false when the file is missing, unreadable or not a dictionary.
    public static bool LoadPlistFromFile(string path, Hashtable plist)
    {
        try { return Fill(PropertyListParser.Parse(new FileInfo(path)), plist); }
        catch (Exception) { return false; }
    }

    public static bool LoadPlistFromText(string text, Hashtable plist)
    {
        try { return Fill(PropertyListParser.Parse(Encoding.UTF8.GetBytes(text)), plist); }
        catch (Exception) { return false; }
    }

    // Parses "(x, y, z)" as Vector3.ToString writes it (brackets or braces optional).
    public static Vector3 Vector3FromString(string text)
    {
        string[] parts = text.Trim().Trim('(', ')', '{', '}', '[', ']').Split(',');
        return new Vector3(ParseFloat(parts[0]), ParseFloat(parts[1]), ParseFloat(parts[2]));
    }

    private static float ParseFloat(string s)
    {
        return float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private static bool Fill(NSObject root, Hashtable plist)
    {
        NSDictionary dict = root as NSDictionary;
        if (dict == null) return false;
        foreach (var entry in dict) plist[entry.Key] = FromPlist(entry.Value);
        return true;
    }

    private static NSObject ToPlist(object value)
    {
        switch (value)
        {
            case IDictionary table:
                NSDictionary dict = new NSDictionary();
                foreach (DictionaryEntry entry in table)
                    if (entry.Value != null) dict.Add(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), ToPlist(entry.Value));
                return dict;
            case string s: return new NSString(s);
            case bool b: return new NSNumber(b);
            case int or long or short or byte or sbyte or ushort or uint: return new NSNumber(Convert.ToInt64(value));
            // Written by its shortest decimal form, so it reads back as the same float.
            case float f: return new NSNumber(double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            case double d: return new NSNumber(d);
            case DateTime t: return new NSDate(t);
            case byte[] data: return new NSData(data);
            case IEnumerable list:
                NSArray array = new NSArray(0);
                foreach (object item in list) if (item != null) array.Add(ToPlist(item));
                return array;
            default: return new NSString(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    private static object FromPlist(NSObject value)
    {
        switch (value)
        {
            case NSDictionary dict:
                Hashtable table = new Hashtable();
                foreach (var entry in dict) table[entry.Key] = FromPlist(entry.Value);
                return table;
            case NSArray array:
                ArrayList list = new ArrayList();
                foreach (NSObject item in array) list.Add(FromPlist(item));
                return list;
            case NSString s: return s.Content;
            case NSNumber n:
                if (n.isBoolean()) return n.ToBool();
                if (n.isInteger()) { long l = n.ToLong(); return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l; }
                return n.floatValue();
            case NSDate date: return date.Date;
            case NSData data: return data.Bytes;
            default: return value.ToObject();
        }
    }
}
