/*
 * Reads a CSV text in UTF-8, from a Unity TextAsset, a Resources asset or a file under the
 * document path, one line at a time. The first line is taken as the header, and its cells map each
 * column name to its index. After Init, each NextLine call replaces the current row's fields,
 * which GetString, GetInt and GetUInt then read by index or header name, and Fini closes the
 * reader. _GetLine splits the stream at "\r\n" or "\n" and appends '\n'. _ParseLine turns that
 * line into fields with a small quote-aware state machine, and both share one StringBuilder.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダブルクォーテーション/コンマ の処理付き csv fileを読むクラス
/// </summary>
/// <remarks>
/// - それぞれの列の値を保持し、列番号/ヘッダ名によるアクセスを可能とする
/// - 行末の \r\n は取り除き、\n に置き換えてから解析する
/// </remarks>
namespace OBDEZA
{
    /// <summary>
    /// m_fields holds the header cells right after Init and the current row after each NextLine, so
    /// reads are only valid between a successful NextLine and the next one.
    /// </summary>
    public class CSVReader
    {
        /// <summary>
        /// Init(string) tests only RESOURCE and DOCUMENT, so any other value leaves the reader
        /// unset.
        /// </summary>
        public enum FileType
        {
            RESOURCE,
            DOCUMENT,
            TEXTASSET
        }


        //! 区切り文字
        static readonly char DELI = ',';

        //! エスケープしている時の文字
        private const char ESCAPE_CHAR='"';
        /// <summary>
        /// _GetLine appends this to every line it returns, so the parser always meets a terminator
        /// and flushes the last field, even when the final line of the stream has no line end.
        /// </summary>
        private const char END_CHAR='\n';

        //! StreamReader
        private StreamReader m_sr;
        //! 列名 -> 列番号 テーブル
        private Dictionary<string, int> m_field2Idx;
        //! 列情報
        private List<string> m_fields=new List<string>();

        //! string builder
        StringBuilder m_bld = new StringBuilder();

        //! ファイル名
        private string m_PathName = string.Empty;

        /// <summary>
        /// Only Init(string) sets this, so after Init(TextAsset) FType reports the enum default,
        /// RESOURCE, and FileName keeps its initial value.
        /// </summary>
        private FileType m_FileType;

        //! ファイル名
        public string FileName {
            get { return m_PathName; }
        }

        public FileType FType {
            get { return m_FileType; }         
        }

        //! 区切り文字
        private char m_separator = CSVReader.DELI;

        /// <summary>
        /// The header is parsed inside Init, so a different separator must be set before Init to
        /// apply to the header too.
        /// </summary>
        public char separator {
            get { return m_separator; }        
            set { m_separator = value; }
        }
        
        private char m_escapeChar = CSVReader.ESCAPE_CHAR;

        /// <summary>
        /// Like separator, this must be set before Init to affect the header line.
        /// </summary>
        public char escapeChar {
            get { return m_escapeChar; }         
            set { m_escapeChar = value; }
        }
        //! csvファイルのfield数(パース結果から割り出し)
        public int fieldCnt {
            // Counts the header's columns, not the current row's, which may hold more, fewer or
            // none.
            get { return m_field2Idx.Count; }
        }

        /// <summary>
        /// The whole asset is copied into a MemoryStream, so the reader never depends on the asset
        /// after this point.
        /// </summary>
        public bool Init(TextAsset textAsset)
        {

            Dbg.Assert(textAsset != null, "CSVReader.Init: textAsset is null");

            MemoryStream stream = new MemoryStream(textAsset.bytes);


            //? これを元に、BOMも自動除外され エンコードもutf-8指定される.
            m_sr = new StreamReader(stream, Encoding.UTF8);
            return _Init();
        }

        //! ファイルを開いて CSV形式で読み込む
        public bool Init(string pathName, FileType type = FileType.RESOURCE)
        {
            m_PathName = pathName;

            m_FileType = type;
            if (type == FileType.RESOURCE)
            {
                // Resources.Load takes a path relative to a Resources folder without extension,
                // and this returns false when no TextAsset is found.
                var textAsset = Resources.Load(pathName, typeof(TextAsset)) as TextAsset;
                if( textAsset == null )
                {
                    Dbg.LogErr("Init:(resource):failed to find: " + pathName );
                    return false;
                }


                MemoryStream stream = new MemoryStream(textAsset.bytes);
                m_sr = new StreamReader(stream, Encoding.UTF8);
            }
            else if (type == FileType.DOCUMENT)
            {
                string docPathName = PathUtil.GetDocumentPath(pathName);

                // A missing file returns false before anything is opened, so Fini must not be
                // called on that path.
                if (!System.IO.File.Exists(docPathName))
                {
                    Dbg.LogErr("Init:(file):failed to find: " + docPathName);
                    return false;
                }
                System.IO.FileStream file = System.IO.File.OpenRead(docPathName);

                m_sr = new StreamReader(file, Encoding.UTF8);
            }

            // Consumes the header line, so the first NextLine yields the first data row.
            return _Init();
        }

        //! 終了、close
        public void Fini()
        {
            Dbg.Assert(m_sr != null, "Fini: reader is null");
            // Closing the StreamReader also closes the MemoryStream or FileStream under it.
            m_sr.Close();
        }

        //! 次の行へ進め、列情報を更新する
        public bool NextLine()
        {
            Dbg.Assert(m_sr != null, "NextLine: reader is null");

            string ret = _GetLine();
            if (ret == null)
            {
                m_fields.Clear();
                // The cleared fields make any later GetString by index fail its bounds assert.
                return false;
            }

            //! 次の行を解析
            _ParseLine(ret, ref m_fields);
            // A malformed line still returns true, but _ParseLine has left zero fields.
            return true;
        }

        //! 指定した列番号のカラムを返す:
        public string GetString(int idx)
        {
            Dbg.Assert(0<=idx && idx <= (m_fields.Count-1), "GetString:({0}): idx out-of-bound: {1}", this.FileName, idx);
            return m_fields[idx];
        }

        //!指定した名前のカラムを返す: ヘッダ名
        public string GetString(string fieldName)
        {
            int outidx=-1;
            // The index comes from the header, so a row with fewer fields than that index makes
            // the List indexer throw ArgumentOutOfRangeException.
            bool bFound = m_field2Idx.TryGetValue(fieldName, out outidx);
            Dbg.Assert(bFound, "GetString:({0}): not found: {1}", this.FileName, fieldName );

            return m_fields[outidx] ;
        }
        public int GetInt(int idx)
        {
            // An empty cell or non-numeric text makes int.Parse throw FormatException.
            return int.Parse(GetString(idx));
        }

        public int GetInt(string fieldName)
        {
            return int.Parse(GetString(fieldName));
        }

        public int GetInt(string fieldName, int defaultvalue)
        {
            var strValue = GetString(fieldName);
            // Only an exactly empty cell uses the default; a cell holding just a space still
            // reaches int.Parse and throws.
            if (string.Empty == strValue)
                return defaultvalue;

            return int.Parse(strValue);
        }

        public uint GetUInt(int idx)
        {
            // uint.Parse throws OverflowException for a negative value such as "-1".
            return uint.Parse(GetString(idx));
        }

        public uint GetUInt(string fieldName, uint defaultvalue)
        {
            var strValue = GetString(fieldName);
            if (string.Empty == strValue)
                return defaultvalue;

            return uint.Parse(strValue);
        }

        public uint GetUInt(string fieldName)
        {
            return uint.Parse(GetString(fieldName));
        }

        /// -------------- private -------------- ///// 
        private bool _Init()
        {
            //! ヘッダ行を解析
            string ret = _GetLine();
            Dbg.Assert(ret != null, "Init: first line is malformatted: {0}", this.FileName);
            _ParseLine(ret, ref m_fields);

            m_field2Idx = new Dictionary<string, int>();
            for (int i = 0; i < m_fields.Count; i++)
            {
                // Dictionary.Add throws ArgumentException on a repeated header name, including two
                // empty header cells.
                m_field2Idx.Add(m_fields[i], i);
            }

            return true;
        }

        //! 1行だけ返す: EOL(\r\n)は \n に置き換える
        private string _GetLine()
        {
            // Null is the only end signal; an empty line comes back as "\n", which parses to one
            // empty field.
            if (m_sr.EndOfStream)
            {
                return null;
            }

            // The builder is shared with _ParseLine, which is safe because ToString below copies
            // the line out before parsing reuses it.
            m_bld.Remove(0, m_bld.Length);

            bool bFound = false;


            /// ------------ streamreader がutf-8 decode済みにしてくれるので、 \r\n 判定でよい.
            // 1 line eolな文字を探す: \r\n, or a bare \n, で判定

            const string eol = "\r\n";

            while (!bFound && !(m_sr.EndOfStream))
            {
                // Each character read is appended before it is compared, so a '\r' not followed by
                // '\n' is kept; only a full "\r\n" pair is removed once the second character
                // matches. A bare '\n' ends the line as well, for files saved with LF line ends.
                for (int i = 0; i < eol.Length; i++)
                {
                    // Read returns an int, which is narrowed to a UTF-16 char.
                    char c = (char) ( m_sr.Read() );
                    m_bld.Append(c);

                    if (c == '\n' && i == 0)
                    {
                        m_bld.Remove(m_bld.Length - 1, 1);
                        bFound = true;
                        break;
                    }
                    if (c != eol[i])
                    {
                        break;
                    }
                    if (i == (eol.Length - 1))
                    {
                        // Example: the stream "a,b\r\nc" gives "a,b" here after the two-char
                        // removal, then "c" on the next call, when EndOfStream stops the outer
                        // loop.
                        m_bld.Remove(m_bld.Length - eol.Length, eol.Length);
                        bFound = true;
                        break;
                    }
                }
            }

            // The '\n' added here is what _ParseLine treats as the end of the last field.
            return (m_bld.ToString() + CSVReader.END_CHAR);

        }

        //! 1行の解析 ---------------- ##### RFC4180  ##### ---------
        private enum ParserState
        {
            Normal,         //!CHARのみ
            Quoted1,        //! quoted1: ESCAPE_CHAR だが不特定
            Quoted2         //! quoted2: ESCAPE_CHANが confirm済み
            //! '"' //! [CHAR]
            //! '"','"' //! [""]
            //! '"' ,DELI
            //! '"', NEWLINE
        }
        /// <summary>
        /// Example: the line "x,""y""",2 followed by '\n' yields the two fields x,"y" and 2. The
        /// opening quote enters Quoted1, each inner "" goes through Quoted2 to append one quote,
        /// and the comma after the closing quote pushes the field.
        /// </summary>
        private void _ParseLine( string line, ref List<string> fields)
        {
            fields.Clear();

            m_bld.Remove(0, m_bld.Length);
            ParserState state = ParserState.Normal;
            int len = line.Length;
            for (int i = 0; i < len; i++)
            {
                char c = line[i];

                switch (state)
                {
                    // Append single char
                case ParserState.Normal:
                    {
                        // A trailing separator, as in "a,\n", pushes "a" and then an empty field
                        // at '\n'.
                        if (c == m_separator || c == END_CHAR)
                        {
                            fields.Add(_PopString(m_bld));                            
                        }
                        else if (c == m_escapeChar)
                        {
                            // A quote in the middle of unquoted text also starts quoting, so ab"c"
                            // becomes the single field abc.
                            state = ParserState.Quoted1;
                        }
                        else
                        {
                            m_bld.Append(c);
                        }
                    }
                    break;

                //! その後 の文字
                case ParserState.Quoted1:
                    {
                        // A '\n' inside quotes ends parsing because _GetLine has already split at
                        // "\r\n" or "\n", so quoted fields cannot span physical lines.
                        if (c == END_CHAR)
                        {
                            Dbg.LogWarn("CSVReader._ParseLine: malformatted lineA: {0}", line);
                            fields.Clear();
                            return;
                        }
                        if (c == m_escapeChar)
                        {
                            // Quoted2 decides whether this quote closed the field or is the first
                            // half of an escaped "".
                            state = ParserState.Quoted2;
                        }
                        else
                        {
                            m_bld.Append(c);
                        }
                    }
                    break;

                case ParserState.Quoted2:
                    {
                        if (c == m_separator || c == END_CHAR)
                        {
                            fields.Add(_PopString(m_bld));
                            state = ParserState.Normal;
                        }
                        else if (c == m_escapeChar)
                        {
                            // A doubled quote inside a quoted field adds one literal quote and
                            // resumes the quoted text.
                            m_bld.Append(c);
                            state = ParserState.Quoted1;
                        }
                        else
                        {
                            // Text right after a closing quote, as in "a"b, is rejected here, and
                            // the whole row comes back with zero fields.
                            Dbg.LogWarn("CSVReader._ParseLine: malformatted lineC: {0}", line);
                            fields.Clear();
                            return;
                        }
                    }
                    break;
                }
            }
            return;
        }

        //! StringBuilder を stringに変換して、clearする
        private string _PopString(StringBuilder bld)
        {
            // Clearing the builder after the copy lets the next field start empty without a new
            // allocation.
            string ret = bld.ToString();
            bld.Remove(0, bld.Length);

            return ret;
        }

    }
}
