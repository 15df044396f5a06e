/*
 * Holds the current access token, its expiry, the account name and the serialized token cache with
 * its format label. These values are readable within the assembly and set only through the
 * constructors and two methods. SetGlobalCredentials copies them from a new authentication result,
 * while SetGlobalCredentialsFromTimelineOptions restores them from values saved on a timeline.
 * Office365Authentication reads SerializedTokenCache before a refresh and writes back through
 * SetGlobalCredentials.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class Office365Credentials
	{
		private DateTimeOffset validUntilUtc;
		private string accessToken;
		private string email;
		private byte[] serializedTokenCache;
		private string serializedTokenCacheFormat;

		internal DateTimeOffset ValidUntilUtc
		{
			get
			{
				return this.validUntilUtc;
			}
			private set
			{
				this.validUntilUtc = value;
			}
		}

		internal string AccessToken
		{
			get
			{
				return this.accessToken;
			}
			private set
			{
				this.accessToken = value;
			}
		}

		internal string Email
		{
			get
			{
				return this.email;
			}
			private set
			{
				this.email = value;
			}
		}

		internal byte[] SerializedTokenCache
		{
			get
			{
				return this.serializedTokenCache;
			}
			private set
			{
				this.serializedTokenCache = value;
			}
		}

		internal string SerializedTokenCacheFormat
		{
			get
			{
				return this.serializedTokenCacheFormat;
			}
			private set
			{
				this.serializedTokenCacheFormat = value;
			}
		}

		/// <summary>
		/// Leaves SerializedTokenCacheFormat unset, so it stays null.
		/// </summary>
		public Office365Credentials( DateTimeOffset validUntilUtc, String accessToken, String email, byte[] serializedTokenCache )
		{
			this.ValidUntilUtc = validUntilUtc;
			this.AccessToken = accessToken;
			this.Email = email;
			this.SerializedTokenCache = serializedTokenCache;
		}

		public Office365Credentials()
		{
		}

		public void SetGlobalCredentials( Microsoft.Identity.Client.AuthenticationResult authResult, byte[] serializedTokenCache, String serializedTokenCacheFormat )
		{
			// Converting to UTC keeps ValidUntilUtc at a zero offset, whatever offset the result
			// carries.
			this.ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
			this.AccessToken = authResult.AccessToken;
			this.Email = authResult.Account.Username;
			this.SerializedTokenCache = serializedTokenCache;
			this.SerializedTokenCacheFormat = serializedTokenCacheFormat;
		}

		public void SetGlobalCredentialsFromTimelineOptions( ExchangeCalendarTimeline timeline )
		{
			try
			{
				this.ValidUntilUtc = DateTimeOffset.Parse( timeline.ValidUntilUtc );
			}
			catch( FormatException )
			{
				// If the stored value cannot be parsed, MinValue is used, which places the expiry
				// before any real time.
				this.ValidUntilUtc = DateTimeOffset.MinValue;
			}

			this.AccessToken = timeline.AccessToken;
			// The timeline stores the cache as ints, and each value is narrowed to one byte by a
			// cast.
			this.SerializedTokenCache = timeline.SerializedTokenCache.Select<int, byte>( n => (byte)n ).ToArray<byte>();
			this.SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
		}
	}
}
