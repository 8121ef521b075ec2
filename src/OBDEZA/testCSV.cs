/*
 * Reads m_textasset as semicolon-separated CSV and logs the record count, then every record with
 * its fields joined by "|||", one record per line.
 */
namespace OBDEZA
{
    using UnityEngine;
    using System.Text;

    public class testCSV : MonoBehaviour
    {
        public TextAsset m_textasset;

        void Start()
        {
            CSVReader reader = new CSVReader();
            reader.separator = ';';

            reader.Init(m_textasset);
            // The field count is read once after Init and reused for every record, so each line is
            // printed with exactly that many fields.
            int fc = reader.fieldCnt;
            int reccnt = 0;
            var sb = new System.Text.StringBuilder();

            while ( reader.NextLine() )
            {
                ++ reccnt;

                for ( int i = 0; i < fc; ++ i )
                {
                    // The last field ends the line instead of adding a separator, so a;b;c prints
                    // as a|||b|||c.
                    if ( i < fc - 1 )
                    {
                        sb.AppendFormat("{0}|||", reader.GetString(i));
                    }
                    else
                    {
                        sb.AppendFormat("{0}\n", reader.GetString(i));
                    }
                }
            }

            Dbg.Log("lc = {0}", reccnt);
            Dbg.Log(sb.ToString());
        }
    }
}
