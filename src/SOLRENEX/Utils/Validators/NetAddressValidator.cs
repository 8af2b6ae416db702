/*
 * A RegexValidator that ignores RegEx and accepts text that Uri.CheckHostName recognises as a DNS
 * name or an IPv4 or IPv6 address.
 */
using System;
using System.ComponentModel;

namespace SOLRENEX.Utils.Validators {
	public class NetAddressValidator : RegexValidator {
		public NetAddressValidator(IContainer container) : base(container) {
		}

		protected override bool IsValid(string text) {
			return Uri.CheckHostName(text) != UriHostNameType.Unknown;
		}
	}
}
