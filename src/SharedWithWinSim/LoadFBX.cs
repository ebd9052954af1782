/*
 * Parses FBX scene text into a tree of named nodes with string properties, which can be queried by
 * slash-separated paths. LoadFBX and LoadFromStream read the ASCII form line by line, pushing a
 * node on each opening brace and popping it on each closing one. LoadFromBinaryStream checks the
 * binary signature and reads the version. It then walks the binary records through BinaryRecord
 * and writes them out as equivalent ASCII text, which goes back through LoadFBXFromString so both
 * formats end in the same tree. The Wide flag set from the version must be in place before any
 * record loads, because it fixes the record header size. Queries through GetValue and GetNode need
 * a completed load, since Base is only built in LoadFromStream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using UnityEngine;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip.Compression;

////////////////////////////////////////////////////////////
/// FBXImporter - A simple parser which can read an ASCII
///  FBX into an easily queryable C# object

public class FBXImporter
{
    private List<FBXObject> Objects = new List<FBXObject>();

    /// <summary>
    /// Root of the parsed tree, named "Document"; it is replaced on every LoadFromStream call and
    /// is null until the first one.
    /// </summary>
    private Node Base;

    /// <summary>
    /// True for binary files whose stored version is 7500 or above, whose record headers use 64-bit
    /// fields; it is copied into every BinaryRecord before that record loads.
    /// </summary>
    private bool Wide = false;

    /// <summary>
    /// Set from the binary header as the integer version divided by 1000, so 7400 becomes "7.4";
    /// ASCII loads leave it unchanged.
    /// </summary>
    public string Version = "6.1";

    /// <summary>
    /// Resolves a path such as "Header/Version" by descending through matching child nodes and
    /// returning the first property whose name matches a segment that is not a child; it returns an
    /// empty string when nothing matches.
    /// </summary>
    public string GetValue(string S)
    {
        return Base.Get(S, "");
    }

    public Node GetNode(string S)
    {
        return Base.GetNode(S);
    }

    /// <summary>
    /// Opens the file, compares its first 22 bytes with the binary signature and closes it again;
    /// only the first 22 of the 23 signature bytes take part in the comparison.
    /// </summary>
    public static bool IsBinary(string FileName)
    {
        FileStream FS = File.OpenRead(FileName);

        byte[] Header = new byte[22];
        FS.Read(Header, 0, 22);

        FS.Close();

        byte[] BinMagicFB = new byte[] { 0x4B, 0x61, 0x79, 0x64, 0x61, 0x72, 0x61, 0x20, 0x46, 0x42, 0x58, 
                                         0x20, 0x42, 0x69, 0x6E, 0x61, 0x72, 0x79, 0x20, 0x20, 0x00, 0x1A, 0x00 };

        for (int i = 0; i < 22; i++)
        {
            if (BinMagicFB[i] != Header[i])
                return false;
        }

        return true;
    }

    ////////////////////////////////////////////////
    private void StringifyBinary(Stream S, ref StringBuilder FBXASCII, int Depth = 0)
    {
        // Each nesting level indents by two spaces; LoadFromStream trims lines, so the indentation
        // only matters for readability.
        string Tabs = "";
        for (int i = 0; i < Depth; i++)
            Tabs += "  ";

        // One record object is reused for every sibling at this depth, and Load overwrites its
        // fields each time.
        BinaryRecord Next = new BinaryRecord();
        Next.Wide = Wide;
        Next.Load(S);

        // A record with an empty name ends the list of siblings, so the loop stops and control
        // returns to the parent level.
        while (Next.Name != "")
        {
            FBXASCII.Append(Tabs + Next.Name + ":");

            // Properties are printed on the same line after the colon, e.g. a record Model with
            // two string properties becomes Model: "a", "b".
            if (Next.HasProperties())
            {
                FBXASCII.Append(" " + Next.LoadPropertiesAsString(S));
            }

            if (Next.HasChildNodes())
            {
                FBXASCII.Append(" {\r\n");
                // Seeks to the end of the property list before recursing, so children are read
                // from the right offset even if property decoding stopped early.
                Next.SkipProperties(S);
                StringifyBinary(S, ref FBXASCII, Depth + 1);
                FBXASCII.Append(Tabs + "}\r\n");
            }
            else
            {
                FBXASCII.Append("\r\n");
            }

            // Jumps to the record's absolute end offset, which is where the next sibling or the
            // terminating empty record starts.
            Next.Skip(S);
            Next.Load(S);
        }       
    }

    public bool LoadFromBinaryStream(Stream S)
    {
        // Reads 27 bytes: the 22-byte signature checked below, then the bytes up to offset 26, so
        // the version can be read as a 32-bit integer at offset 23.
        byte[] Header = new byte[28];
        S.Read(Header, 0, 27);

        byte[] BinMagicFB = new byte[] { 0x4B, 0x61, 0x79, 0x64, 0x61, 0x72, 0x61, 0x20, 0x46, 0x42, 0x58, 
                                         0x20, 0x42, 0x69, 0x6E, 0x61, 0x72, 0x79, 0x20, 0x20, 0x00, 0x1A, 0x00 };

        for (int i = 0; i < 22; i++)
        {
            if (BinMagicFB[i] != Header[i])
            {
                Console.WriteLine("Invalid Binary FBX Header");
                S.Close();

                return false;
            }
        }

        float FBXVersion = 0f;
        // A stored value of 7400 gives 7.4 and Wide false; 7500 gives 7.5 and Wide true.
        FBXVersion = System.BitConverter.ToInt32(Header, 23) / 1000.0f;
        Wide = System.BitConverter.ToInt32(Header, 23) >= 7500;
        Console.WriteLine("Loading Binary FBX - Version " + FBXVersion);

        Version = FBXVersion.ToString();

        StringBuilder ASCIIEquivalent = new StringBuilder();

        // Record parsing starts right after the 27 header bytes read above, at the first top-level
        // record.
        StringifyBinary(S, ref ASCIIEquivalent);

        try
        {
            S.Close();
        }
        catch { }

        try
        {
            // Writes the converted text to a fixed path when that folder exists; any failure is
            // swallowed so that loading continues.
            if (Directory.Exists("c:\\tmp"))
            {
                StreamWriter SW = File.CreateText("c:\\tmp\\ARDIsample.fbx");
                SW.WriteLine(ASCIIEquivalent.ToString());
                SW.Flush();
                SW.Close();
            }
        }
        catch{}

        // Builds the node tree from the generated text, so binary and ASCII input are queried the
        // same way.
        LoadFBXFromString(ASCIIEquivalent.ToString());

        return true;
    }

    public bool LoadFBXFromString(string Content)
    {
        // The text is encoded as ASCII, so any non-ASCII characters become '?' before parsing.
        byte[] ByteArray = Encoding.ASCII.GetBytes(Content);
        MemoryStream S = new MemoryStream(ByteArray, 0, ByteArray.Length);
        bool Success = LoadFromStream(S);
        S.Close();
        return Success;
    }

    public bool LoadFromStream(Stream S)
    {
        // Stack of open nodes: its last entry is the node that new properties and children attach
        // to, and Base sits at the bottom.
        List<Node> NodeStack = new List<Node>();

        // The property created most recently from a key line; lines with no colon are appended to
        // it, whichever node it belongs to.
        Node.Property LastProperty = null;

        Base = new Node();
        Base.Children = new List<Node>();
        Base.Name = "Document";

        Node CurrentNode = Base;

        NodeStack.Add(CurrentNode);

        TextReader R = new StreamReader(S);

        string Line = R.ReadLine();
        while (Line != null)
        {
            Line = Line.Trim();

            if (Line == "")
            {
                Line = R.ReadLine();
                continue;
            }

            // Lines starting with ';' are comments in the text format and are skipped.
            if (Line[0] == ';')
            {
                Line = R.ReadLine();
                continue;
            }

            // A closing brace ends the current node and makes its parent current again.
            if (Line.Trim() == "}")
            {
                NodeStack.RemoveAt(NodeStack.Count - 1);
                CurrentNode = NodeStack[NodeStack.Count - 1];
                Line = R.ReadLine();
                continue;
            }

            // Only the first colon separates the name, so values containing "::" keep their
            // colons.
            int f = Line.IndexOf(":");
            if (f == -1)
            {
                // Continuation lines are joined with no separator after trimming, e.g. "a: 1,2,"
                // followed by "3,4" yields "1,2,3,4".
                if (LastProperty != null)
                    LastProperty.Value += Line;

                Line = R.ReadLine();
                continue;
            }

            string Name = Line.Substring(0, f);
            string Data = Line.Substring(f + 1).Trim();

            bool IsNewArdiObj = false;

            // An opening brace anywhere in the data starts a child node instead of a property, and
            // the text before the brace is kept.
            f = Data.IndexOf("{");
            if (f != -1)
            {
                IsNewArdiObj = true;
                Data = Data.Substring(0, f).Trim();
            }
            else
            {
                if(CurrentNode.Properties == null)
                    CurrentNode.Properties = new List<Node.Property>(); 
                                                          
                LastProperty = new Node.Property(Name, Data);
                CurrentNode.Properties.Add(LastProperty);
            }

            if (IsNewArdiObj == true)
            {
                Node NewNode = new Node();

                // Text before the brace becomes an unnamed property, e.g. Model: "Model::Cube",
                // "Mesh" { gives a node Model with property "" holding "Model::Cube", "Mesh".
                if (Data != "")
                {
                    NewNode.Properties = new List<Node.Property>();
                    NewNode.Properties.Add(new Node.Property("", Data));
                }

                NewNode.Name = Name;

                if (CurrentNode.Children == null)
                    CurrentNode.Children = new List<Node>();

                CurrentNode.Children.Add(NewNode);
                // The new node stays current until its matching closing brace.
                CurrentNode = NewNode;
                NodeStack.Add(CurrentNode);
            }

            Line = R.ReadLine();
        }

        return true;
    }

    public bool LoadFBX(string Filename)
    {
        Objects.Clear();

        // Binary files are refused here; they can only be read through LoadFromBinaryStream with
        // an already opened stream.
        if (IsBinary(Filename) == true)
        {
            Debug.LogError("FBX Load Error - Binary FBX Files Are Not Currently Supported!");
            return false;
        }
        else
        {
            Stream Stream = File.Open(Filename, FileMode.Open);
            bool Success = LoadFromStream(Stream);
            Stream.Close();

            return Success;
        }
    }

    /// <summary>
    /// Tree node holding a name, ordered name/value properties and child nodes; names may repeat,
    /// and lookups take either the first match or all matches.
    /// </summary>
    public class Node
    {
        public class Property
        {
            public string Name;
            public string Value;

            public Property(string N, string V)
            {
                Name = N;
                Value = V;
            }
        }
        public string Name = "";
        /// <summary>
        /// Null until the first property is added; lookups substitute an empty list.
        /// </summary>
        public List<Property> Properties;
        public List<Node>     Children = new List<Node>();

        public void LoadProperties(string s)
        {
            Properties = new List<Property>();
        }

        public string Get(string Target, string Default = "")
        {
            // Each segment either moves into the first child with that name or, if there is none,
            // is looked up among the current node's properties, returning the first match at once.
            // Segments that match nothing leave the current node unchanged, so Get("X/Version")
            // finds Version on this node when X is absent.
            string[] Parts = Target.Split('/');
            
            Node N = this;

            foreach (string Part in Parts)
            {
                bool Success = false;
                foreach (Node C in N.Children)
                {
                    if (C.Name == Part)
                    {
                        Success = true;
                        N = C;
                        break;
                    }
                }

                if (Success == false)
                {
                    foreach (Property P in N.Properties ?? new List<Property>())
                    {
                        if (P.Name == Part)
                        {
                            return P.Value;
                        }
                    }
                }
            }

            return "";
        }
        
        public string[] GetAllValues(string Target)
        {
            // Walks the path like Get but keeps going after a property match, collecting every
            // property value whose name equals a non-child segment; it returns null, not an empty
            // array, when nothing matched.
            List<string> Found = new List<string>();

            string[] Parts = Target.Split('/');

            Node N = this;

            foreach (string Part in Parts)
            {
                bool Success = false;
                foreach (Node C in N.Children)
                {
                    if (C.Name == Part)
                    {
                        Success = true;
                        N = C;
                        break;
                    }
                }

                if (Success == false)
                {
                    foreach (Property P in N.Properties ?? new List<Property>())
                    {
                        if (P.Name == Part)
                        {
                            Found.Add(P.Value);
                        }
                    }
                }
            }

            if (Found.Count == 0)
                return null;

            return Found.ToArray();
        }

        public Property[] GetAllProperties(string Target)
        {
            // Same walk as GetAllValues, but it returns the Property objects themselves so callers
            // can read both name and value; null when nothing matched.
            List<Property> Found = new List<Property>();

            string[] Parts = Target.Split('/');

            Node N = this;

            foreach (string Part in Parts)
            {
                bool Success = false;
                foreach (Node C in N.Children)
                {
                    if (C.Name == Part)
                    {
                        Success = true;
                        N = C;
                        break;
                    }
                }

                if (Success == false)
                {
                    foreach (Property P in N.Properties ?? new List<Property>())
                    {
                        if (P.Name == Part)
                        {
                            Found.Add(P);
                        }
                    }
                }
            }

            if (Found.Count == 0)
                return null;

            return Found.ToArray();
        }

        public string GetProperty(string Target = "", string Default = "")
        {
            // Looks only at this node's own properties, and the first match wins; a null or empty
            // value gives Default.
            foreach (Property P in this.Properties ?? new List<Property>())
            {
                if(P.Name == Target)
                {
                    if (P.Value == null)
                        return Default;

                    if (P.Value.Length == 0)
                        return Default;

                    // A value starting with a quote has its first and last characters removed,
                    // e.g. "Mesh" in quotes becomes Mesh; the last character is taken to be the
                    // closing quote.
                    if (P.Value[0] == '\"')
                        return P.Value.Substring(1, P.Value.Length - 2);

                    return P.Value;
                }
            }

            return Default;
        }

        public Node GetNode(string Target)
        {
            // Succeeds only when the final segment matches a child of the node reached so far; a
            // missing middle segment is passed over rather than failing, and null is returned
            // otherwise.
            string[] Parts = Target.Split('/');

            Node CurrentNode = this;

            for(int i = 0; i < Parts.Length; i++)
            {
                string Part = Parts[i];

                foreach (Node N in CurrentNode.Children)
                {
                    if (N.Name == Part)
                    {
                        CurrentNode = N;

                        if (i == Parts.Length - 1)
                        {
                            return CurrentNode;
                        }

                        break;
                    }                    
                }
            }

            return null;
        }
    }


    /// <summary>
    /// Reads one binary record header at a time and decodes its properties into the text form the
    /// ASCII parser expects. The offsets it stores are absolute stream positions, so the stream
    /// must support seeking.
    /// </summary>
    class BinaryRecord
    {
        public string Name = "";
        public long Beginning;
        public bool Wide;

        /// <summary>
        /// Absolute offset just past this record, including its nested records.
        /// </summary>
        int EndPoint;
        int PropertyListLength;
        int PropertyCount;
        /// <summary>
        /// Position right after the name, where the property list begins; ChildPoint +
        /// PropertyListLength is where nested records start.
        /// </summary>
        long ChildPoint;     
   
        public string LoadPropertiesAsString(Stream S)
        {
            StringBuilder SB = new StringBuilder();

            // Properties are separated by a comma and a space; each begins with a one-byte type
            // code that decides how many bytes follow.
            for (int i = 0; i < PropertyCount; i++)
            {
                if (i > 0)
                    SB.Append(", ");

                int TypeCode = S.ReadByte();

                if (TypeCode == 0x59) //Y - 16-bit integer
                {
                    byte[] Tmp = new byte[2];
                    S.Read(Tmp, 0, 2);
                    int Value = (int) System.BitConverter.ToInt16(Tmp, 0);
                    SB.Append(Value);
                }
                else if (TypeCode == 0x43) //C Single-bit bool (0: False, 1: True)
                {
                    if (S.ReadByte() == 0)
                        SB.Append("false");
                    else
                        SB.Append("true");
                }
                else if (TypeCode == 0x49) //Integer
                {
                    byte[] Tmp = new byte[4];
                    S.Read(Tmp, 0, 4);
                    int Value = System.BitConverter.ToInt32(Tmp, 0);
                    SB.Append(Value);
                }
                else if (TypeCode == 0x46) //Float
                {
                    byte[] Tmp = new byte[4];
                    S.Read(Tmp, 0, 4);
                    float Value = System.BitConverter.ToSingle(Tmp, 0);
                    SB.Append(Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (TypeCode == 0x44) //Double
                {
                    byte[] Tmp = new byte[8];
                    S.Read(Tmp, 0, 8);
                    double Value = System.BitConverter.ToDouble(Tmp, 0);
                    SB.Append(Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (TypeCode == 0x53) //String
                {
                    byte[] Tmp = new byte[4];
                    S.Read(Tmp, 0, 4);
                    int Length = System.BitConverter.ToInt32(Tmp, 0);

                    Tmp = new byte[Length];
                    S.Read(Tmp, 0, Length);

                    // The first 0x00 0x01 byte pair in a string is replaced by two colons, so the
                    // two pieces are joined by "::" as in the text format; later pairs are left as
                    // they are.
                    for (int j = 0; j < Length - 1; j++)
                    {
                        if (Tmp[j] == 0x00 && Tmp[j + 1] == 0x01)
                        {
                            Tmp[j] = 0x3A;
                            Tmp[j + 1] = 0x3A;
                            break;
                        }
                    }

                    SB.Append("\"" + Encoding.ASCII.GetString(Tmp) + "\"");
                }
                else if (TypeCode == 0x4C) //Long
                {
                    byte[] Tmp = new byte[8];
                    S.Read(Tmp, 0, 8);
                    long Value = System.BitConverter.ToInt64(Tmp, 0);
                    SB.Append(Value);
                }
                else if (TypeCode >= 0x62)//Any Array-like type
                {
                    // Array header: element count, encoding flag and byte length of the stored
                    // data, each a 32-bit integer.
                    byte[] Tmp = new byte[12];
                    S.Read(Tmp, 0, 12);
                    int ArrayLength = System.BitConverter.ToInt32(Tmp, 0);
                    int Encoding = System.BitConverter.ToInt32(Tmp, 4);
                    int CompressedLength = System.BitConverter.ToInt32(Tmp, 8);

                    // With any encoding other than 1, the elements are read straight from the file
                    // stream.
                    Stream UncompressedStream = S;

                    if (Encoding == 1) //zlib compression used!
                    {
                        byte[] Buffer = new byte[CompressedLength];
                        // The two bytes read and discarded here are the zlib stream header, which
                        // Inflater(true) does not expect.
                        int j = S.ReadByte();
                        j = S.ReadByte();

                        // The 2 header bytes plus the 4-byte checksum read after inflating account
                        // for the 6 subtracted; e.g. a stored length of 100 leaves 94 bytes of raw
                        // deflate data.
                        S.Read(Buffer, 0, CompressedLength - 6);

                        UncompressedStream = new MemoryStream();
                        Inflater IF = new Inflater(true);
                        IF.SetInput(Buffer);

                        byte[] Buffer2 = new byte[1024];
                        int X =    1024;
                        // Inflates in 1024-byte chunks until a call returns fewer than 1024 bytes,
                        // which is taken as the end of the data.
                        while (X == 1024)
                        {
                            X = IF.Inflate(Buffer2, 0, 1024);
                            UncompressedStream.Write(Buffer2, 0, X);
                        }

                        // Rewinds so that element decoding below starts at the first inflated
                        // byte.
                        UncompressedStream.Seek(0, SeekOrigin.Begin);

                        //Skip the adler checksum in the footer
                        Tmp = new byte[4];
                        S.Read(Tmp, 0, 4);
                    }

                    if (UncompressedStream == null)
                    {                    
                        Console.WriteLine("Unable to deflate compressed stream.");
                        Console.WriteLine("ERROR: Unable to interpret binary property type " + TypeCode);
                        S.Seek(ChildPoint + PropertyListLength, SeekOrigin.Begin);
                        break;
                    }

                    // Elements are joined with commas and no spaces; floating values use the
                    // round-trip "R" format with invariant culture so they parse back exactly.
                    StringBuilder NewValue = new StringBuilder();

                    if (TypeCode == 0x64) //Doubles
                    {                      
                        Tmp = new byte[8];

                        for (int j = 0; j < ArrayLength; j++)
                        {
                            UncompressedStream.Read(Tmp, 0, 8);
                            double Value = System.BitConverter.ToDouble(Tmp, 0);

                            if (j != 0)
                                NewValue.Append(",");
                            NewValue.Append(Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }

                    if (TypeCode == 0x66) //Floats
                    {
                        Tmp = new byte[4];

                        for (int j = 0; j < ArrayLength; j++)
                        {
                            UncompressedStream.Read(Tmp, 0, 4);
                            float Value = System.BitConverter.ToSingle(Tmp, 0);

                            if (j != 0)
                                NewValue.Append(",");
                            NewValue.Append(Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }

                    if (TypeCode == 0x69) //Int32
                    {
                        Tmp = new byte[4];

                        for (int j = 0; j < ArrayLength; j++)
                        {
                            UncompressedStream.Read(Tmp, 0, 4);
                            int Value = System.BitConverter.ToInt32(Tmp, 0);
                            if (j != 0)
                                NewValue.Append(",");
                            NewValue.Append(Value);
                        }
                    }

                    if (TypeCode == 0x6C) //Long
                    {
                        Tmp = new byte[8];

                        for (int j = 0; j < ArrayLength; j++)
                        {
                            UncompressedStream.Read(Tmp, 0, 8);
                            long Value = System.BitConverter.ToInt64(Tmp, 0);
                            if (j != 0)
                                NewValue.Append(",");
                            NewValue.Append(Value);
                        }
                    }

                    // Each byte of a bit array becomes 1 if it is nonzero and 0 otherwise.
                    if (TypeCode == 0x62) //Bit Array
                    {
                        for (int j = 0; j < ArrayLength; j++)
                        {
                            int k = UncompressedStream.ReadByte();
                            if (j != 0)
                                NewValue.Append(",");

                            if (k != 0)
                                NewValue.Append("1");
                            else
                                NewValue.Append("0");
                        }
                    }

                    SB.Append(NewValue);
                }
                else
                {
                    // An unknown scalar type code cannot be sized, so reading jumps to the end of
                    // the property list and the remaining properties of this record are dropped.
                    Console.WriteLine("ERROR: Unable to interpret binary property type " + TypeCode);
                    S.Seek(ChildPoint + PropertyListLength, SeekOrigin.Begin);
                    break;
                }
            }

            return SB.ToString();
        }

        public void SkipProperties(Stream S)
        {
            // When the list is empty, the stream is already at the first nested record.
            if (PropertyListLength > 0)
            {
                S.Seek(ChildPoint + PropertyListLength, SeekOrigin.Begin);
            }
        }  

        public void SkipChildNodes(Stream S)
        {
            S.Seek(EndPoint, SeekOrigin.Begin);
        }

        public void Skip(Stream S)
        {
            // Skipping a record means jumping to its end offset, which also passes over any nested
            // records.
            SkipChildNodes(S);
        }

        public bool HasProperties()
        {
            if (PropertyListLength > 0)
                return true;
            return false;
        }

        public bool HasChildNodes()
        {
            // Nested records exist exactly when the property list does not run all the way to the
            // record's end offset.
            if (ChildPoint + PropertyListLength == EndPoint)
                return false;
            return true;
        }

        public void Load(Stream S)
        {
            Name = "";

            Beginning = S.Position;

            //Read Header
            int HeaderLength = Wide ? 25 : 13;
            // Narrow headers hold three 32-bit fields plus a one-byte name length (13 bytes); wide
            // headers hold three 64-bit fields plus that byte (25 bytes).
            byte[] Header = new byte[HeaderLength];
            S.Read(Header, 0, HeaderLength);

            // The fields are end offset, property count and property list byte length, in that
            // order; wide values are cast to int.
            EndPoint = Wide ? (int)System.BitConverter.ToInt64(Header, 0) : System.BitConverter.ToInt32(Header, 0);
            PropertyCount = Wide ? (int)System.BitConverter.ToInt64(Header, 8) : System.BitConverter.ToInt32(Header, 4);
            PropertyListLength = Wide ? (int)System.BitConverter.ToInt64(Header, 16) : System.BitConverter.ToInt32(Header, 8);

            // The name length is the final header byte; zero leaves Name empty, which
            // StringifyBinary treats as the end of a sibling list.
            int NameLength = Header[HeaderLength - 1];

            if (NameLength != 0)
            {
                byte[] String = new byte[NameLength];

                S.Read(String, 0, NameLength);
                Name = System.Text.Encoding.ASCII.GetString(String);
            }

            ChildPoint = S.Position;
        }
    }
}
