/*
 * Sends mail through each Mail.SendMail overload, then finds it in the maildir's "new" folder by
 * subject and checks its headers and body. A GUID in each subject lets a message be found among
 * others left there, so runs need no cleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using Xunit;

namespace CoreClassLibrary.Tests
{
    /// <summary>
    /// Mail goes to aiosmtpd on 127.0.0.1:25, which stores each message in the maildir named by MAILDIR.
    /// </summary>
    public class MailTests
    {
        private static string Received(string subject)
        {
            // If MAILDIR is unset the path is a bare "new", relative to the working folder.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("MAILDIR") ?? "", "new");
            // Polls up to 100 times at 100 ms, about ten seconds, since the server may store the
            // message after SendMail returns.
            for (int i = 0; i < 100; i++)
            {
                string found = Directory.GetFiles(folder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("Subject: " + subject));
                // Line ends become "\n" so that "\n\n" marks the end of the headers.
                if (found != null) return found.Replace("\r\n", "\n");
                Thread.Sleep(100);
            }
            throw new Exception("no message with subject " + subject + " in " + folder);
        }

        private static string Header(string message, string name)
        {
            // Returns only the first line of a header, so folded continuation lines are lost; a
            // message with no blank line makes IndexOf return -1 and Substring throw.
            string line = message.Substring(0, message.IndexOf("\n\n")).Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
            return line == null ? null : line.Substring(name.Length + 2);
        }

        [Fact]
        public void SendMail_ThroughTheClassesOwnServer()
        {
            string one = "one " + Guid.NewGuid(), many = "many " + Guid.NewGuid();
            // The short form, with no server, sends HTML at X-Priority 1.
            Mail.SendMail("site@mail.example", "amy@mail.example", one, "<b>Hello</b>");
            // Several recipients share one To header, joined with ", ".
            Mail.SendMail("site@mail.example", new[] { "amy@mail.example", "bob@mail.example" }, many, "<i>Hi all</i>");
            string first = Received(one), second = Received(many);
            Assert.Equal("site@mail.example", Header(first, "From"));
            Assert.Equal("amy@mail.example", Header(first, "To"));
            Assert.Equal("1", Header(first, "X-Priority"));
            Assert.StartsWith("text/html", Header(first, "Content-Type"));
            Assert.Contains("<b>Hello</b>", first.Substring(first.IndexOf("\n\n")));
            Assert.Equal("amy@mail.example, bob@mail.example", Header(second, "To"));
            Assert.Contains("<i>Hi all</i>", second);
        }

        [Fact]
        public void SendMail_ThroughAGivenServer()
        {
            string one = "given " + Guid.NewGuid(), many = "given many " + Guid.NewGuid();
            // Here the server, credentials, priority and HTML flag are given: Low gives X-Priority
            // 5 and false gives text/plain.
            Mail.SendMail("site@mail.example", "amy@mail.example", one, "plain text", "localhost", "user@mail.example", "secret", MailPriority.Low, false);
            // Normal priority writes no X-Priority header, and true gives HTML.
            Mail.SendMail("site@mail.example", new[] { "amy@mail.example", "bob@mail.example" }, many, "plain too", "localhost", "user@mail.example", "secret", MailPriority.Normal, true);
            string first = Received(one), second = Received(many);
            Assert.Equal("5", Header(first, "X-Priority"));
            Assert.StartsWith("text/plain", Header(first, "Content-Type"));
            Assert.Contains("plain text", first);
            Assert.Null(Header(second, "X-Priority"));
            Assert.Equal("amy@mail.example, bob@mail.example", Header(second, "To"));
            Assert.StartsWith("text/html", Header(second, "Content-Type"));
        }

        [Fact]
        public void SendMail_RefusesBadAddresses()
        {
            Assert.Equal("接收人邮箱地址格式错误：nobody", Assert.Throws<Exception>(() => Mail.SendMail("a@mail.example", "nobody", "s", "b")).Message);
            // With several recipients, the message names the first malformed one, "bad".
            Assert.Equal("接收人邮箱地址格式错误：bad", Assert.Throws<Exception>(() => Mail.SendMail("a@mail.example", new[] { "b@mail.example", "bad" }, "s", "b")).Message);
            Assert.Equal("发送人邮箱地址格式错误:me", Assert.Throws<Exception>(() => Mail.SendMail("me", "b@mail.example", "s", "b")).Message);
            // The credential user name is checked as an address too, so "user" is refused before
            // any connection is made.
            Assert.Equal("與憑據關聯的用戶名格式错误:user", Assert.Throws<Exception>(() =>
                Mail.SendMail("a@mail.example", "b@mail.example", "s", "b", "localhost", "user", "p", MailPriority.Normal, false)).Message);
        }
    }
}
