/*
 * A password made for a time window validates inside it, including at its end, but not before it,
 * after it, once a character is changed, or when malformed. Create refuses windows that end before
 * they start or run too long.
 */
using System;
using Ralranor.Security;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class AdminPasswordTests
	{
		[Fact]
		public void PasswordValidOnlyInsideItsWindow()
		{
			DateTime from = new DateTime(2010, 5, 5, 10, 0, 0);
			string password = AdminPassword.Create(from, from.AddHours(2));

			Assert.True(AdminPassword.Validate(password, from.AddMinutes(61)));
			Assert.True(AdminPassword.Validate(password, from.AddHours(2)));
			Assert.False(AdminPassword.Validate(password, from.AddMinutes(-1)));
			Assert.False(AdminPassword.Validate(password, from.AddMinutes(121)));
			Assert.False(AdminPassword.Validate("a" + password.Substring(1), from.AddMinutes(61)));
			Assert.False(AdminPassword.Validate("B", from));
		}

		[Fact]
		public void CreateRejectsBadWindows()
		{
			DateTime from = new DateTime(2010, 5, 5, 10, 0, 0);
			Assert.Throws<SecurityException>(() => AdminPassword.Create(from, from.AddMinutes(-5)));
			Assert.Throws<SecurityException>(() => AdminPassword.Create(from, TimeSpan.FromMinutes(256 * 5)));
			// Validate throws on null instead of returning false.
			Assert.Throws<ArgumentNullException>(() => AdminPassword.Validate(null, from));
		}
	}
}
