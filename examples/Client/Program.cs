/*
 * Example command-line client that opens one message channel to a server, builds a proxy for each
 * service on it, waits for them to open, and then calls each service once, printing every answer.
 * Main reads host, port and the test user, phone and email from the arguments, starts the channel,
 * and runs every call through Call so one failure is printed and the rest still run.
 */
using System;
using System.IO;
using System.Threading;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.Welravik.ClientServices;
using SOLRENEX.Welravik.Common;

namespace Welravik.Examples
{
	/// <summary>
	/// Connects to a running Welravik server and calls each client proxy once, printing the answers.
	/// Usage: Client.exe host port user password phone email
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Prints the label with the call's result; any exception is caught and printed with its
		/// message, so later calls still run.
		/// </summary>
		static void Call(string what, Func<object> call)
		{
			try
			{
				Console.WriteLine("{0}: {1}", what, call());
			}
			catch (Exception e)
			{
				Console.WriteLine("{0}: failed: {1}", what, e.Message);
			}
		}

		static void Wait(params SOLRENEX.ServiceModel.MsgBus.Client.Service[] services)
		{
			// Polls every 50 ms until every service reports Openned or 10 seconds pass, then waits
			// 200 ms more; a timeout is not reported and Main carries on.
			var end = DateTime.Now.AddSeconds(10);
			while (DateTime.Now < end && !Array.TrueForAll(services, s => s.Openned)) Thread.Sleep(50);
			Thread.Sleep(200);
		}

		public static int Main(string[] args)
		{
			// Fewer than six arguments print the usage line and give exit code 1.
			if (args.Length < 6)
			{
				Console.WriteLine("Usage: Client.exe host port user password phone email");
				return 1;
			}
			string user = args[2], password = args[3], phone = args[4], email = args[5];
			// int.Parse runs outside Call, so a non-numeric port throws out of Main.
			var channel = new MessageChannel(args[0], int.Parse(args[1]), 5);
			var kerberos = new WelravikKerberos(channel);
			var welravik = new WelravikService(channel, "welravik");
			var storage = new ProtocolStorageService(channel, "protocols");
			var dfstore = new DFStoreService(channel, "dfstore");
			var spectrum = new SpectrumService(channel, "spectrum");
			var plc = new PlcService(channel);
			var gsm = new GsmService(channel);
			var mail = new MailService(channel);
			var lights = new LightsMonitorService(channel, "lights");
			channel.Start();
			Wait(kerberos, welravik, storage, dfstore, spectrum, plc, gsm, mail, lights);

			// A null permission list becomes an empty array, because string.Join throws on a null
			// array.
			Call("kerberos.CheckUser", () => string.Join(",", kerberos.CheckUser(user, password) ?? new FytoPermision[0]));
			var protocol = @"{ ""repeat"": 1, ""logic"": """", ""sections"": [ { ""parts"": [ { ""group-name"": ""T"", ""type"": ""temp"",
				""union-tag"": ""t"", ""unit"": ""C"", ""vars"": [ ""temperature"" ], ""phases"": [ { ""type"": ""const"", ""value"": 220, ""duration"": ""01:00:00"" } ] } ] } ] }";
			// The protocol text is set before StartProtocol, which is given the current time
			// formatted with the invariant culture.
			Call("welravik.StartProtocol", () => { welravik.Protocol.Set(protocol); return welravik.StartProtocol(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)); });
			Thread.Sleep(500);
			Call("welravik.busy", () => welravik.Busy.Value);
			Call("welravik.StopProtocol", () => welravik.StopProtocol());
			Call("protocols.Store(1)", () => { storage.Store(new ProtocolSlot { Order = 1, Name = "example", Protocol = protocol, Description = "from the example" }); return "OK"; });
			Call("protocols.Read(1)", () => storage.Read(1).Name);
			Call("protocols.ReadSlots", () => storage.ReadSlots().Length + " slots");
			// A null stream prints "no file"; otherwise only the file's first line is printed.
			Call("dfstore.GetFile(today)", () => { var s = dfstore.GetFile(DateTime.Today); return s == null ? "no file" : new StreamReader(s).ReadLine(); });
			Call("spectrum.RefreshSpectrum", () => { spectrum.RefreshSpectrum(); Thread.Sleep(500); return spectrum.LastSpectrum == null ? "none yet" : spectrum.LastSpectrum.Data.Length + " points"; });
			// Writes 40 to Light2, then reads the value back 300 ms later.
			Call("plc.White2 percent", () => { plc.Light2.Percent.Set(40.0); Thread.Sleep(300); return plc.Light2.Percent.Value; });
			Call("gsm.TestPresent", () => gsm.TestPresent());
			Call("gsm.AddPhone", () => { gsm.AddPhone(phone, "example"); return string.Join(",", gsm.GetNumbers()); });
			Call("gsm.SendSMS", () => { gsm.SendSMS(phone, "Welravik", "SMS from the example client"); return "sent"; });
			Call("mail.AddEmail", () => { mail.AddEmail(email); return "added"; });
			Call("mail.SendEmail", () => { mail.SendEmail(email, "Welravik", "Mail from the example client"); return "sent"; });
			Call("lights.SetUptime(LED 1 = 10 h)", () => { lights.SetUptime("LED", 1, 10); return "OK"; });
			Call("lights.ReadUptimes", () => lights.ReadUptimes());
			// Exit code is 0 even when some calls failed.
			channel.Stop();
			return 0;
		}
	}
}
