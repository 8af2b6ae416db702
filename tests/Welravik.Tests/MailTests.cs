/*
 * Tests mail sending and address lists against an SMTP sink on the local port from
 * WELRAVIK_SMTP_PORT, 12525 by default, which logs every message to smtp.log under WELRAVIK_DATA.
 * NewMailService first stores settings with port 1 under SmtpConst.REGISTRY_KEY, starts an
 * SmtpService in the pool, and then points it at the sink. WaitForMail finds each sent mail in the
 * log by its unique subject. The list tests check that added addresses persist in email.xml and
 * that a LocalDb list keeps working after a duplicate add.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Smtp;
using SOLRENEX.Smtp.SqlCe;
using SOLRENEX.Welravik.Server.Services.Smtp;
using Xunit;

namespace Welravik.Tests
{
	public class MailTests
	{
		/// <summary>A bus channel that hands messages to the pool and keeps its replies</summary>
		internal static readonly string Sink = Path.Combine(Environment.GetEnvironmentVariable("WELRAVIK_DATA") ?? ".", "smtp.log");

		/// <summary>The "mail" service built from its config section in a started pool, then set (as SmtpControl stores them) to the test SMTP sink</summary>
		static SmtpService NewMailService(ProtoBus bus, string path)
		{
			// Stored settings with port 1 are written first; the service's Settings are replaced
			// with the sink's once the pool has started.
			new SmtpSettings("127.0.0.1", 1, "old@test.example", false, "", "").Write(SmtpConst.REGISTRY_KEY);
			var pool = bus.Pool;
			var cfg = new ServiceConfig(XElement.Parse("<service name='mail' classid='SOLRENEX.Welravik.Server.Services.Smtp.SmtpService'/>"));
			var mail = new SmtpService(pool, cfg, path);
			pool.Start();
			mail.Settings = SinkSettings();
			return mail;
		}

		/// <summary>SMTP settings of the test SMTP sink</summary>
		internal static SmtpSettings SinkSettings()
		{
			var port = int.Parse(Environment.GetEnvironmentVariable("WELRAVIK_SMTP_PORT") ?? "12525");
			return new SmtpSettings("127.0.0.1", port, "welravik@test.example", false, "", "");
		}

		internal static string WaitForMail(string subject)
		{
			// Polls the log 50 times, 100 ms apart, about 5 s in all, and returns null if the
			// subject never appears.
			for (int i = 0; i < 50; i++)
			{
				var text = File.ReadAllText(Sink);
				// From the last mail with this subject, search back to the MESSAGE FOLLOWS marker
				// before it, and return from there to the end of the log so the headers and body
				// are included.
				var start = text.LastIndexOf("Subject: " + subject);
				if (start >= 0)
					return text.Substring(text.LastIndexOf("---------- MESSAGE FOLLOWS", start));
				Thread.Sleep(100);
			}
			return null;
		}

		[Fact]
		public void SendCommandDeliversMailToTheSmtpServerOfTheStoredSettings()
		{
			var bus = new ProtoBus();
			var mail = NewMailService(bus, Bus.NewDir());
			var settings = SinkSettings();
			// With ValidCertificate true, no global certificate validation callback may be left
			// set after the send.
			settings.ValidCertificate = true;
			mail.Settings = settings;
			var subject = "bus-" + Guid.NewGuid().ToString("N");

			// Query 400 with the recipient, subject and body.
			var reply = bus.Query(MessageBuilder.CreateQuery(mail.ID, 0, 400, "alice@test.example", subject, "body of the mail"));

			Assert.Equal(ErrorCode.OK, reply.Error);
			var text = WaitForMail(subject);
			Assert.Contains("To: alice@test.example", text);
			Assert.Contains("From: welravik@test.example", text);
			Assert.Contains("body of the mail", text);
			Assert.Null(System.Net.ServicePointManager.ServerCertificateValidationCallback);
		}

		[Fact]
		public void AddedAddressIsKeptInEmailXmlAndGetsTheMailToTheList()
		{
			var path = Bus.NewDir();
			var bus = new ProtoBus();
			var mail = NewMailService(bus, path);

			// 401 adds an address; the same address again is refused, and AddEmail throws on text
			// that is not an address.
			Assert.Equal(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(mail.ID, 0, 401, "bob@test.example")).Error);
			Assert.NotEqual(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(mail.ID, 0, 401, "bob@test.example")).Error);
			Assert.ThrowsAny<Exception>(() => mail.AddEmail("not an address"));

			// The list is kept in email.xml under the service path and read back with
			// FileDbEmailList.
			Assert.Equal(new[] { "bob@test.example" }, new FileDbEmailList(Path.Combine(path, "email.xml")).GetAddresses());
			var subject = "list-" + Guid.NewGuid().ToString("N");
			// A new service on the same path mails the stored list.
			NewMailService(new ProtoBus(), path).SendEmail(subject, "alarm");
			Assert.Contains("To: bob@test.example", WaitForMail(subject));
		}

		[Fact]
		public void LocalDbListKeepsAddingAndRemovingAfterAnAddressIsAddedTwice()
		{
			// After the duplicate add throws, the list must still accept adds and removes.
			var list = LocalDbEmailList.Create(Bus.NewDir());
			list.AddEmail("bob@test.example");
			Assert.ThrowsAny<Exception>(() => list.AddEmail("bob@test.example"));
			list.AddEmail("eve@test.example");
			list.RemoveEmail("bob@test.example");
			Assert.Equal(new[] { "eve@test.example" }, list.GetAddresses());
		}
	}
}
