/*
 * Checks that EmailBLL.MakeToEmail sends mail over SMTP and writes an EmailLog row, using a
 * netDumbster server on port 2525 as the mail server. A worker finishes the sending, so SentLog
 * polls the database until the row for the given title has a RetCode.
 */
using System.Linq;
using System.Threading;
using netDumbster.smtp;
using WelveNix.BLL;
using WelveNix.DBModel;
using WelveNix.DBModel.Logs;
using Xunit;

namespace WelveNix.Tests
{
    public class MailTests : TestHost
    {
        /// <summary>
        /// Waits, ten seconds at most, for the worker to finish the log row of the mail with that title.
        /// </summary>
        static EmailLog SentLog(string title)
        {
            // Thread.Sleep sits in the loop's increment, so it runs after each failed check; after
            // the hundredth try the method returns null.
            for (var i = 0; i < 100; i++, Thread.Sleep(100))
            {
                using (var db = new WelveNixDB())
                {
                    // A row whose RetCode is still null is not finished yet, so it is passed over.
                    var log = db.EmailLog.FirstOrDefault(t => t.Title == title && t.RetCode != null);
                    if (log != null) return log;
                }
            }
            return null;
        }

        [Fact]
        public void MakeToEmail_sends_the_mail_and_logs_it()
        {
            using (var server = SimpleSmtpServer.Start(2525))
            {
                EmailBLL.MakeToEmail("审核通知", "已充值", "user@example.test", 3);

                var log = SentLog("审核通知");
                Assert.Equal("成功", log.RetCode);
                Assert.True(log.IsSuccess);
                Assert.Equal(new object[] { 3, "已充值", "user@example.test" }, new object[] { log.EmailTypeId, log.Content, log.Email });
                var mail = server.ReceivedEmail.Single();
                // The sender address comes from the mail settings, not from the arguments.
                Assert.Equal("noreply@welvenix.local", mail.FromAddress.Address);
                Assert.Equal("user@example.test", mail.ToAddresses.Single().Address);
                Assert.Equal("审核通知", mail.Headers["Subject"]);
                Assert.Equal("已充值", mail.MessageParts[0].BodyData);
            }
        }

        [Fact]
        public void MakeToEmail_logs_an_empty_address_and_a_failed_send()
        {
            using (var server = SimpleSmtpServer.Start(2525))
            {
                // An empty address sends nothing but is still logged, with RetCode 邮箱为空.
                EmailBLL.MakeToEmail("empty", "body", "", 1);
                Assert.Equal("邮箱为空", SentLog("empty").RetCode);
                Assert.Equal(0, server.ReceivedEmailCount);
            }

            // This mail is sent after the server has been disposed, so the connection fails and
            // the log records the failure.
            EmailBLL.MakeToEmail("down", "body", "user@example.test", 1);
            var log = SentLog("down");
            Assert.False(log.IsSuccess);
            Assert.NotEqual("成功", log.RetCode);
        }
    }
}
