/*
 * Checks CommonSettingsBLL.Load, EmployeeBLL.UpdateReCount and EmployeeBLL.DeleteFileByPath
 * against the test host's database and application folder.
 */
using System;
using System.IO;
using System.Linq;
using WelveNix.BLL;
using WelveNix.DBModel;
using Xunit;

namespace WelveNix.Tests
{
    public class SettingsTests : TestHost
    {
        [Fact]
        public void Load_sets_the_page_size_and_the_languages()
        {
            CommonSettingsBLL.Load();

            // These values are expected from the test settings: a page size of 15 and a single
            // language, id 1, code cn.
            Assert.Equal(15, CommonSettingsBLL.Pager_Count);
            Assert.Equal("cn", CommonSettingsBLL.GetLanguageCode(1));
            Assert.Equal("[{\"id\":1,\"code\":\"cn\",\"name\":\"中文\"}]", CommonSettingsBLL.GetLanguageJSON());
        }

        [Fact]
        public void UpdateReCount_saves_the_count()
        {
            using (var db = new WelveNixDB())
            {
                db.UploadLog.Add(new UploadLog { FileUrl = "/upload/a.doc" });
                db.SaveChanges();
            }
            // Each call adds one to the RelCount of the log with that URL, taking it from 0 to 2
            // here.
            EmployeeBLL.UpdateReCount("/upload/a.doc");
            EmployeeBLL.UpdateReCount("/upload/a.doc");

            using (var db = new WelveNixDB())
                Assert.Equal(2, db.UploadLog.Single().RelCount);
        }

        [Fact]
        public void DeleteFileByPath_deletes_the_file_under_the_application_root()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "upload", "a.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "a");

            // The URL path is resolved under the application's base directory.
            EmployeeBLL.DeleteFileByPath("/upload/a.txt");
            Assert.False(File.Exists(path));
            // A second call on a file that no longer exists must not throw.
            EmployeeBLL.DeleteFileByPath("/upload/a.txt");
        }
    }
}
