using System;
using System.Globalization;
using System.IO;
using PhotoLib;
using Xunit;

namespace ElroRio.Tests
{
    public class ClassIOTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void AClassWrittenToAppDataIsReadBack()
        {
            ClassIO.WriteClassFile("ClassIOTests.xml", new Sample() { Name = "kiosk", Count = 3 }, typeof(Sample));
            string path = Path.Combine(ClassIO.AppDataFolder, "ClassIOTests.xml");
            Sample read = (Sample)ClassIO.ReadClassFile(path, typeof(Sample));
            File.Delete(path);

            Assert.Equal("kiosk", read.Name);
            Assert.Equal(3, read.Count);
        }

        [Fact]
        public void ValidatePathAcceptsOnlyAFolderThatIsThereOrMade()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            Assert.False(ClassIO.ValidatePath("  ", "Blank", true));
            Assert.True(ClassIO.ValidatePath(Path.GetTempPath(), "Existing", false));
            Assert.False(ClassIO.ValidatePath(missing, "Missing", false));
            Assert.False(Directory.Exists(missing));
            Assert.True(ClassIO.ValidatePath(missing, "Missing", true));
            Assert.True(Directory.Exists(missing));
            Directory.Delete(missing);
        }

        [Fact]
        public void WriteLineAppendsDatedLinesToTheLog()
        {
            string path = Path.Combine(ClassIO.AppDataFolder, "ClassIOTests.log");
            ClassIO.WriteLine("ClassIOTests.log", "first", false);
            ClassIO.WriteLine("ClassIOTests.log", "second", true);
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);

            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" first", lines[0]);
            Assert.EndsWith(" second", lines[1]);
            Assert.Equal(DateTime.Now.Date, DateTime.ParseExact(lines[1].Substring(0, 19), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Date);
        }

        [Fact]
        public void CheckDateKeepsTheLatestDateAndLetsTheCurrentDatePass()
        {
            string path = Path.Combine(ClassIO.AppDataFolder, "LatestDate.txt");
            DateTime ahead = DateTime.Now.AddHours(1);

            // A camera clock an hour ahead is within the day's margin.
            ClassIO.CheckDate(ahead);
            ClassIO.CheckDate(DateTime.Now);

            DateTime kept = DateTime.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            Assert.Equal(ahead.ToUniversalTime(), kept);
        }
    }
}
