using System;
using System.IO;
using ElroRio.UI;
using PhotoLib;
using Xunit;

namespace ElroRio.Tests
{
    /// <summary>
    /// These use the machine's own files in AppDataFolder, and put back what was there.
    /// </summary>
    public class UserDataTests
    {
        private static void WithFile(string fileName, Action<string> test)
        {
            string path = Path.Combine(ClassIO.AppDataFolder, fileName);
            byte[] saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                test(path);
            }
            finally
            {
                if (saved != null)
                    File.WriteAllBytes(path, saved);
                else
                    File.Delete(path);
            }
        }

        [Fact]
        public void SavedUserDataIsLoadedBack()
        {
            WithFile("UserData.xml", path =>
            {
                new UserData() { FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", UserKey = "KEY-1" }.Save();
                UserData loaded = UserData.Load();

                Assert.Equal("Ann", loaded.FirstName);
                Assert.Equal("Lee", loaded.LastName);
                Assert.Equal("ann@example.com", loaded.Email);
                Assert.Equal("KEY-1", loaded.UserKey);
            });
        }

        [Fact]
        public void AMissingOrUnreadableUserFileGivesABlankUserData()
        {
            WithFile("UserData.xml", path =>
            {
                File.Delete(path);
                Assert.Equal("", UserData.Load().UserKey);

                File.WriteAllText(path, "not xml");
                UserData loaded = UserData.Load();
                Assert.Equal("", loaded.UserKey);
                Assert.Null(loaded.FirstName);
            });
        }

        [Fact]
        public void CachedEmailListLoadsTheSavedListOrAnEmptyOne()
        {
            WithFile("CachedEmailList.xml", path =>
            {
                File.Delete(path);
                Assert.Empty(CachedEmailList.Load());

                ClassIO.WriteClassFile("CachedEmailList.xml", new CachedEmailList() { "ann@example.com" }, typeof(CachedEmailList));
                Assert.Equal(new[] { "ann@example.com" }, CachedEmailList.Load());

                File.WriteAllText(path, "not xml");
                Assert.Empty(CachedEmailList.Load());
            });
        }
    }
}
