/*
 * Sends an email on a thread-pool thread and records the attempt in an email log row. MakeToEmail
 * packs its arguments into an anonymous object and queues MakeToEmailAsync. That method reads the
 * values back by property name, inserts a log row marked unsuccessful, and sends through an SMTP
 * client built from app settings. It then updates the row with the outcome. The caller returns
 * before sending finishes and never sees an error; failures reach only the log.
 */
using LansumCommon.Net;
using WelveNix.DBModel;
using LansumCommon;
using System;
using System.Net.Mail;
using System.Configuration;

namespace WelveNix.BLL
{
    /// <summary>
    /// 邮件业务逻辑类
    /// </summary>
    public class EmailBLL
    {
        //异步发送邮件
        public static void MakeToEmail(string title, string EmailInfo, string ToEmail, byte type)
        {
            // These property names must match the strings read back in MakeToEmailAsync, because
            // the values travel as an untyped object.
            var para = new { title, EmailInfo, ToEmail, type };
            System.Threading.ThreadPool.QueueUserWorkItem(MakeToEmailAsync, para);
            
        }
        //异步发送邮件
        private static void MakeToEmailAsync(object obj)
        {
            var title = LansumCommon.PropertyHelper.GetProperty<string>(obj, "title");
            var EmailInfo = LansumCommon.PropertyHelper.GetProperty<string>(obj, "EmailInfo");
            var ToEmail = LansumCommon.PropertyHelper.GetProperty<string>(obj, "ToEmail");
            var type = LansumCommon.PropertyHelper.GetProperty<byte>(obj, "type");
            using (var dbContext = new WelveNixDB())
            {
                var emailLog = new DBModel.Logs.EmailLog();
                try
                {
                    emailLog.EmailTypeId = type;
                    emailLog.Title = title;
                    emailLog.Content = EmailInfo;
                    emailLog.Email = ToEmail;
                    emailLog.IsSuccess = false;
                    // The row is written before sending, so each attempt leaves a record even if
                    // the send fails. If this insert throws, the method returns and no email is
                    // sent.
                    emailLog.CreateAndFlush(dbContext);
                }
                catch (Exception e)
                {
                    LansumCommon.Log4Helper.Error("插入邮件记录失败,原因如下:" + e);
                    return;
                }
                var Email = "";
                SmtpClient smtp = Getsmtp();
                var address = ConfigurationManager.AppSettings["SendAddress"];
                if (ToEmail == null)
                {
                    // A null recipient falls back to the ErrorEmail setting. An empty string is
                    // kept and then counts as no address below.
                    Email = ConfigurationManager.AppSettings["ErrorEmail"];
                }
                else
                {
                    Email = ToEmail;
                }

                try
                {
                    if (string.IsNullOrEmpty(Email))
                    {
                        emailLog.RetCode = "邮箱为空";
                        emailLog.IsSuccess = false;
                    }
                    else
                    {
                        //设置邮件格式
                        using (smtp)
                        using (MailMessage Message = SendMail2.MailMessage2(address, ConfigurationManager.AppSettings["MailDisplayName"], Email, title, EmailInfo, null))
                        {
                            smtp.Send(Message);
                        }
                        emailLog.RetCode = "成功";
                        emailLog.IsSuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is stored as the return code of the log row.
                    emailLog.RetCode = ex.Message;
                    emailLog.IsSuccess = false;
                    LansumCommon.Log4Helper.Error("发送邮件失败,原因如下:" + ex);
                }
                try
                {
                    // This runs after either outcome, so the row holds the final result. If the
                    // update fails, that is only logged.
                    emailLog.UpdateAndFlush(dbContext);
                }
                catch (Exception ey)
                {
                    LansumCommon.Log4Helper.Error("更新邮件记录失败,原因如下:" + ey);
                }
            }
        }

        /// <summary>
        /// 设置发送邮件服务器
        /// </summary>
        protected static SmtpClient Getsmtp()
        {
            string MailHost = System.Configuration.ConfigurationManager.AppSettings["MailHost"];
            string MailUserName = System.Configuration.ConfigurationManager.AppSettings["MailUserName"];
            string MailPassword = System.Configuration.ConfigurationManager.AppSettings["MailPassword"];

            //建立SMTP客户端,初始化一个 System.Net.Mail.SmtpClient 类的新实例
            return SendMail2.MailSmtpServer(MailHost, MailUserName, MailPassword);
        }
    }
}
