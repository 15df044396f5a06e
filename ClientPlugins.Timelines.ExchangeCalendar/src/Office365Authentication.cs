/*
 * Obtains an access token for the EWS scope through the Microsoft identity client, either
 * interactively or silently, and stores the result in a shared Office365Credentials instance.
 * RefreshTokenSilentlyAsync first copies the saved token cache bytes from the credentials into a
 * field. The before-access callback loads those bytes into the library's cache, and the
 * after-access callback copies the cache back into the field whenever it changes. Each path ends
 * by passing the token result and the captured bytes, labelled with the MsalV3 format name, to
 * SetGlobalCredentials.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class Office365Authentication
	{
		/// <summary>
		/// Format label stored alongside the cache bytes; it matches the SerializeMsalV3 call used
		/// when the cache is captured.
		/// </summary>
		private const string TokenCacheFormat = "MsalV3";
		private readonly Office365Credentials credentials;
		/// <summary>
		/// Carries the token cache between the callbacks and the credentials object; null means
		/// nothing is loaded into the library's cache.
		/// </summary>
		private byte[] serializedTokenCache;

		public Office365Authentication( Office365Credentials globalCredentials )
		{
			this.credentials = globalCredentials;
		}

		/// <summary>
		/// Tries the MsalV3 layout first and falls back to the AdalV3 layout; if both fail, the
		/// errors are only logged and the library's cache stays empty.
		/// </summary>
		private void OnBeforeAccess( TokenCacheNotificationArgs a )
		{
			if( this.serializedTokenCache != null )
			{
				try
				{
					a.TokenCache.DeserializeMsalV3( this.serializedTokenCache );
				}
				catch( Exception ex )
				{
					ApplicationLog.WriteError( ex );

					try
					{
						a.TokenCache.DeserializeAdalV3( this.serializedTokenCache );
					}
					catch( Exception ex2 )
					{
						ApplicationLog.WriteError( ex2 );
					}
				}
			}
		}

		/// <summary>
		/// Replaces the bytes only when the library reports a change, so an access that changes
		/// nothing keeps the previous cache.
		/// </summary>
		private void OnAfterAccess( TokenCacheNotificationArgs a )
		{
			if( a.HasStateChanged )
			{
				this.serializedTokenCache = a.TokenCache.SerializeMsalV3();
			}
		}

		public async Task AuthenticateAsync()
		{
			var publicClientApp = PublicClientApplicationBuilder.Create( "5f9b08b5-efa3-47cb-8220-04f41b87bed2" ).WithRedirectUri( "msal5f9b08b5-efa3-47cb-8220-04f41b87bed2://auth" ).Build();
			// This callback is registered before the token request, so the field already holds the
			// newly written cache when SetGlobalCredentials reads it.
			publicClientApp.UserTokenCache.SetAfterAccess( this.OnAfterAccess );

			var authenticationResult = await publicClientApp.AcquireTokenInteractive( new[] { "https://outlook.office365.com/EWS.AccessAsUser.All" } ).ExecuteAsync();

			this.credentials.SetGlobalCredentials( authenticationResult, this.serializedTokenCache, TokenCacheFormat );
		}

		/// <summary>
		/// With shouldAuthenticate false, a silent request is made with the first cached account;
		/// an MsalUiRequiredException from either path falls back to interactive sign-in, and any
		/// other exception is only logged.
		/// </summary>
		public async Task RefreshTokenSilentlyAsync( Boolean shouldAuthenticate )
		{
			try
			{
				this.serializedTokenCache = this.credentials.SerializedTokenCache;

				if( shouldAuthenticate )
				{
					await this.AuthenticateAsync().ConfigureAwait( false );
				}
				else
				{
					var publicClientApp = PublicClientApplicationBuilder.Create( "5f9b08b5-efa3-47cb-8220-04f41b87bed2" ).WithRedirectUri( "msal5f9b08b5-efa3-47cb-8220-04f41b87bed2://auth" ).Build();

					publicClientApp.UserTokenCache.SetBeforeAccess( this.OnBeforeAccess );

					var allAccounts = await publicClientApp.GetAccountsAsync().ConfigureAwait( false );

					publicClientApp.UserTokenCache.SetAfterAccess( this.OnAfterAccess );

					var authenticationResult = await publicClientApp.AcquireTokenSilent( new[] { "https://outlook.office365.com/EWS.AccessAsUser.All" }, allAccounts.FirstOrDefault() ).ExecuteAsync();

					this.credentials.SetGlobalCredentials( authenticationResult, this.serializedTokenCache, TokenCacheFormat );
				}
			}
			catch( Exception ex )
			{
				if( ex is MsalUiRequiredException )
				{
					await this.AuthenticateAsync().ConfigureAwait( false );
				}
				else
				{
					ApplicationLog.WriteError( ex );
				}
			}
		}
	}
}
