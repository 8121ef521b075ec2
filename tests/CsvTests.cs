/*
 * Checks CSVReader against text held in a TextAsset, a Resources file and a document file. Read
 * wraps a string in a TextAsset and asserts that Init succeeds; each test then steps through
 * records with NextLine and reads fields by index or by header name. Messages from the reader are
 * checked through errors and Logged.
 */
using System;
using System.IO;
using System.Text;
using OBDEZA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CsvTests : EngineTest
{
    static CSVReader Read(string text)
    {
        var reader = new CSVReader();
        Assert.True(reader.Init(new TextAsset(text)));
        return reader;
    }

    [Fact]
    public void TestCsvLogsTheRecordsOfASemicolonFile()
    {
        var data = new TextAsset("id;name\r\n1;\"a;b\"\r\n2;c\r\n");
        // The scene's build action creates the testCSV component with the data; LoadScene is
        // queued to the end of the frame, so the test steps two frames before checking the log.
        EngineLoop.AddScene("Csv", () => new GameObject("testCSV").AddComponent<testCSV>().m_textasset = data);
        SceneManager.LoadScene(0);
        Frames(2);
        Assert.True(Logged("lc = 2"));
        // The quoted a;b stays one field because ; is the separator in this file.
        Assert.True(Logged("1|||a;b\n2|||c\n"));
    }

    [Fact]
    public void QuotedFieldsHeaderNamesAndNumbers()
    {
        // Doubled quotes inside a quoted field read as one quote, a bare \r stays inside a field,
        // and 4294967295 is uint.MaxValue.
        var r = Read("id,text,count,note\r\n7,\"say \"\"hi\"\", you\",,a\rb\r\n-3,\"\",12,\r\n4294967295,x,,z");
        Assert.Equal(4, r.fieldCnt);
        Assert.True(r.NextLine());
        Assert.Equal("say \"hi\", you", r.GetString("text"));
        Assert.Equal("a\rb", r.GetString(3));
        Assert.Equal(7, r.GetInt("id"));
        Assert.Equal(7u, r.GetUInt(0));
        // The count field is empty on this line, so the given default is returned.
        Assert.Equal(5, r.GetInt("count", 5));
        Assert.Equal(6u, r.GetUInt("count", 6u));

        Assert.True(r.NextLine());
        Assert.Equal(-3, r.GetInt(0));
        Assert.Equal("", r.GetString("text"));
        Assert.Equal(12, r.GetInt("count", 5));
        Assert.Equal(12u, r.GetUInt("count", 6u));
        Assert.Equal(12u, r.GetUInt("count"));
        Assert.Equal("", r.GetString(3));

        Assert.True(r.NextLine());
        Assert.Equal(uint.MaxValue, r.GetUInt("id"));
        Assert.Equal("z", r.GetString("note"));
        Assert.False(r.NextLine());

        // lines may end with a bare line feed
        var lf = Read("id,text\n1,\"x,y\"\n2,z\n");
        Assert.Equal(2, lf.fieldCnt);
        Assert.True(lf.NextLine());
        Assert.Equal("x,y", lf.GetString("text"));
        Assert.True(lf.NextLine());
        Assert.Equal(2, lf.GetInt("id"));
        Assert.False(lf.NextLine());
        Assert.Empty(errors);
    }

    [Fact]
    public void MalformedLineLeavesNoFieldsAndTheNextLineReadsAgain()
    {
        var r = Read("a,b\r\n\"open,1\r\n\"shut\"x,2\r\n3,4\r\n");
        Assert.True(r.NextLine());
        Assert.True(Logged("CSVReader._ParseLine: malformatted lineA: \"open,1"));
        // A malformed line still counts as read but leaves no fields, so indexing it logs an error
        // and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => r.GetString(0));
        Assert.Contains("GetString:(): idx out-of-bound: 0", errors[0]);
        Assert.True(r.NextLine());
        // Text after a closing quote is the second malformed form, and it is reported separately.
        Assert.True(Logged("CSVReader._ParseLine: malformatted lineC: \"shut\"x,2"));
        Assert.True(r.NextLine());
        Assert.Equal("4", r.GetString("b"));
    }

    [Fact]
    public void ReadsFromResourcesAndDocumentsAndReportsMissingFiles()
    {
        string res = Resources.folder, docs = Application.persistentDataPath;
        string tmp = Path.Combine(Path.GetTempPath(), "csv-" + Guid.NewGuid().ToString("N"));
        try
        {
            // Both folders point into a fresh temp directory and are put back in finally, so other
            // tests see the originals.
            Resources.folder = Path.Combine(tmp, "Resources");
            Application.persistentDataPath = Path.Combine(tmp, "docs");
            Directory.CreateDirectory(Path.Combine(Resources.folder, "data"));
            Directory.CreateDirectory(Application.persistentDataPath);
            // written with a byte order mark, which the reader drops
            File.WriteAllText(Path.Combine(Resources.folder, "data", "levels.csv"), "name,hp\r\nSlime,3\r\n", Encoding.UTF8);
            File.WriteAllText(PathUtil.GetDocumentPath("save.csv"), "slot,level\r\n0,5\r\n");

            var r = new CSVReader();
            // Resource paths name no extension, while document files are named in full.
            Assert.True(r.Init("data/levels"));
            Assert.True(r.NextLine());
            Assert.Equal("Slime", r.GetString("name"));
            r.Fini();

            r = new CSVReader();
            Assert.True(r.Init("save.csv", CSVReader.FileType.DOCUMENT));
            Assert.True(r.NextLine());
            Assert.Equal(5u, r.GetUInt("level"));
            r.Fini();
            Assert.Empty(errors);

            Assert.False(new CSVReader().Init("data/missing"));
            Assert.False(new CSVReader().Init("missing.csv", CSVReader.FileType.DOCUMENT));
            Assert.Equal(new[] { "Init:(resource):failed to find: data/missing",
                "Init:(file):failed to find: " + PathUtil.GetDocumentPath("missing.csv") }, errors);
        }
        finally
        {
            Resources.folder = res;
            Application.persistentDataPath = docs;
            Directory.Delete(tmp, true);
        }
    }
}
