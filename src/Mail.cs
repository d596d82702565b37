/*
 * Sends mail over SMTP through four SendMail overloads. They differ only in taking one recipient
 * or several, and in taking the server and credentials from the caller or from the class's static
 * defaults. Each overload checks the sender and every recipient with checkemail before the message
 * is sent, so a bad address throws before any connection is made. The overloads with explicit
 * settings also check the credential user name. The message and the SmtpClient are disposed
 * together after Send, and the default-settings overloads always send HTML at high priority.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace CoreClassLibrary
{
    public class Mail
    {
        /// <summary>
        /// Server and credentials used by the two overloads that take only from, to, subject and
        /// body.
        /// </summary>
        static readonly string m_MailServer = "127.0.0.1";
        static readonly string m_UserName = "noreply@mail.example";
        static readonly string m_Password = "YOUR_PASSWORD";
        /// <summary>
        /// 发送邮件功能重载方法
        /// </summary>
        /// <remarks>		
        /// </remarks>
        /// <param name="from">发送人的邮箱地址</param>
        /// <param name="to">接收人的地址队列</param>
        /// <param name="subject">邮件的主題</param>
        /// <param name="body">邮件的內容</param>
        /// <param name="mailServer">用于发送邮件的管理服务器</param>
        /// <param name="userName">与憑據關聯的用戶名.</param>
        /// <param name="password">用戶名與用戶密碼|域(如果有)一并传递</param>
        /// <param name="priority">郵件的優先级</param>
        /// <param name="isBodyHtml">是否是HTML格式</param>
        public static void SendMail(string from, string[] to, string subject, string body, string mailServer, string userName, string password, MailPriority priority, bool isBodyHtml)
        {
            // The credential user name must itself pass the address check, so a plain account name
            // is rejected here.
            if (!checkemail(from)) throw new Exception("发送人邮箱地址格式错误:" + from);
            if (!checkemail(userName)) throw new Exception("與憑據關聯的用戶名格式错误:" + userName);

            //发送人的邮箱
            MailAddress From = new MailAddress(from);

            //收件人的邮箱
            MailAddress To;
            MailMessage mailMsg = new MailMessage();
            mailMsg.From = From;
            // Recipients are checked one by one as they are added; the first bad one throws and
            // nothing is sent. An empty array passes this loop with no To address added.
            foreach (string t in to)
            {
                if (!checkemail(t)) throw new Exception("接收人邮箱地址格式错误：" + t);
                To = new MailAddress(t);
                mailMsg.To.Add(To);
            }

            //邮件标题
            mailMsg.Subject = subject;

            //邮件正文
            mailMsg.Body = body;

            //正文格式是不是Html
            mailMsg.IsBodyHtml = isBodyHtml;

            //提到邮件优先级
            mailMsg.Priority = priority;

            // Both the message and the client are disposed when the block ends, whether Send
            // succeeds or throws.
            using (mailMsg)
            using (SmtpClient sc = new SmtpClient(mailServer))
            {
                // UseDefaultCredentials is set before Credentials because assigning it resets the
                // Credentials property.
                sc.UseDefaultCredentials = false;
                sc.Credentials = new NetworkCredential(userName, password);
                // Network delivery sends the message straight to the SMTP server instead of
                // writing it to a pickup directory.
                sc.DeliveryMethod = SmtpDeliveryMethod.Network;

                sc.Send(mailMsg);
            }
        }


        /// <summary>
        /// 发送邮件功能重载方法
        /// </summary>
        /// <remarks>		
        /// </remarks>			
        /// <param name="from">发送人的邮箱地址</param>
        /// <param name="to">邮件接收人的地址队列</param>
        /// <param name="subject">邮件的主题</param>
        /// <param name="body">邮件的内容</param>
        public static void SendMail(string from, string[] to, string subject, string body)
        {
            // Unlike the nine-argument form, this overload fixes an HTML body and high priority,
            // and uses the static server and account.
            if (!checkemail(from)) throw new Exception("发送人邮箱地址格式错误:" + from);
            //发送人的邮箱
            MailAddress From = new MailAddress(from);

            //收件人的邮箱
            MailAddress To;
            MailMessage mailMsg = new MailMessage();
            mailMsg.From = From;
            foreach (string t in to)
            {
                if (!checkemail(t)) throw new Exception("接收人邮箱地址格式错误：" + t);
                To = new MailAddress(t);
                mailMsg.To.Add(To);
            }

            //邮件标题
            mailMsg.Subject = subject;

            //邮件正文
            mailMsg.Body = body;

            //正文格式是不是Html
            mailMsg.IsBodyHtml = true;

            //提到邮件优先级
            mailMsg.Priority = MailPriority.High;

            using (mailMsg)
            using (SmtpClient sc = new SmtpClient(m_MailServer))
            {
                sc.UseDefaultCredentials = false;
                sc.Credentials = new NetworkCredential(m_UserName, m_Password);
                sc.DeliveryMethod = SmtpDeliveryMethod.Network;

                sc.Send(mailMsg);
            }
        }
        /// <summary>
        /// 发送邮件功能重载方法
        /// </summary>
        /// <remarks>		
        /// </remarks>
        /// <param name="from">发送人的邮箱地址</param>
        /// <param name="to">邮件接收人的地址</param>
        /// <param name="subject">邮件的主題</param>
        /// <param name="body">邮件的內容</param>
        /// <param name="mailServer">用于发送邮件的管理服务器</param>
        /// <param name="userName">与憑據關聯的用戶名.</param>
        /// <param name="password">用戶名與用戶密碼|域(如果有)一并传递</param>
        /// <param name="priority">郵件的優先级</param>
        /// <param name="isBodyHtml">是否是HTML格式</param>
        public static void SendMail(string from, string to, string subject, string body, string mailServer, string userName, string password, MailPriority priority, bool isBodyHtml)
        {

            if (!checkemail(from)) throw new Exception("发送人邮箱地址格式错误:" + from);
            if (!checkemail(userName)) throw new Exception("與憑據關聯的用戶名格式错误:" + userName);
            // All three addresses are checked before the message is built; the single recipient
            // goes through the same check as each array entry does.
            if (!checkemail(to)) throw new Exception("接收人邮箱地址格式错误：" + to);

            //发送人的邮箱
            MailAddress From = new MailAddress(from);

            //收件人的邮箱
            MailAddress To;
            MailMessage mailMsg = new MailMessage();
            mailMsg.From = From;
            To = new MailAddress(to);
            mailMsg.To.Add(To);

            //邮件标题
            mailMsg.Subject = subject;

            //邮件正文
            mailMsg.Body = body;

            //正文格式是不是Html
            mailMsg.IsBodyHtml = isBodyHtml;

            //提到邮件优先级
            mailMsg.Priority = priority;

            using (mailMsg)
            using (SmtpClient sc = new SmtpClient(mailServer))
            {
                sc.UseDefaultCredentials = false;
                sc.Credentials = new NetworkCredential(userName, password);
                sc.DeliveryMethod = SmtpDeliveryMethod.Network;

                sc.Send(mailMsg);
            }
        }


        /// <summary>
        /// 发送邮件功能重载方法
        /// </summary>
        /// <remarks>		
        /// </remarks>			
        /// <param name="from">发送人的邮箱地址</param>
        /// <param name="to">邮件接收人的地址</param>
        /// <param name="subject">邮件的主题</param>
        /// <param name="body">邮件的内容</param>
        public static void SendMail(string from, string to, string subject, string body)
        {
            // Same checks as the other single-recipient overload, but with the static server and
            // account instead of caller-supplied ones.
            if (!checkemail(from)) throw new Exception("发送人邮箱地址格式错误:" + from);
            //收件人的邮箱
            MailAddress To;
            if (!checkemail(to)) throw new Exception("接收人邮箱地址格式错误：" + to);

            //发送人的邮箱
            MailAddress From = new MailAddress(from);

            MailMessage mailMsg = new MailMessage();
            mailMsg.From = From;
            To = new MailAddress(to);
            mailMsg.To.Add(To);

            //邮件标题
            mailMsg.Subject = subject;

            //邮件正文
            mailMsg.Body = body;

            //正文格式是不是Html
            mailMsg.IsBodyHtml = true;

            //提到邮件优先级
            mailMsg.Priority = MailPriority.High;

            using (mailMsg)
            using (SmtpClient sc = new SmtpClient(m_MailServer))
            {
                sc.UseDefaultCredentials = false;
                sc.Credentials = new NetworkCredential(m_UserName, m_Password);
                sc.DeliveryMethod = SmtpDeliveryMethod.Network;

                sc.Send(mailMsg);
            }
        }
        private static bool checkemail(string email)
        {
            string strRegex = @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            Regex re = new Regex(strRegex);
            Match m = re.Match(email);
            if (m.Success)
            {
                return true;
            }
            return false;
        }
    }
}
