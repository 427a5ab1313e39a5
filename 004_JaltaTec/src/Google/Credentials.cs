/*
 * Reads Google account credentials through an ICredentials provider and passes each property
 * straight through to it. One nested provider makes static calls to an Android Java class once, at
 * construction, and stores the access token, refresh token, user name, expiry date and set flag.
 * The other returns fixed values. The public constructor picks the fixed-value provider, so every
 * property of Credentials returns those fixed values.
 */
using System;
using UnityEngine;

namespace Google
{
    public class Credentials : ICredentials
    {
        private class Credentials_Android : ICredentials
        {
            public string AccessToken { get; private set; }

            public string RefreshToken { get; private set; }

            public string UserName { get; private set; }

            public bool AreSet { get; private set; }

            public DateTime TokenExpirationDate { get; private set; }

            public Credentials_Android()
            {
                // The using block disposes the Java class reference once all five static reads are
                // done.
                using (AndroidJavaClass androidJava = new AndroidJavaClass("co.jaltatecutils.viewerplugin.google.Credentials"))
                {
                    string tokenExpirationDateString = androidJava.CallStatic<string>("GetTokenExpirationDate");

                    AccessToken = androidJava.CallStatic<string>("GetAccessToken");
                    RefreshToken = androidJava.CallStatic<string>("GetRefreshToken");
                    UserName = androidJava.CallStatic<string>("GetUserName");
                    // A null or empty expiry string becomes DateTime.MaxValue, so the token is
                    // treated as never expiring. Any other string goes through DateTime.Parse,
                    // which throws FormatException if the text is not a date.
                    TokenExpirationDate = string.IsNullOrEmpty(tokenExpirationDateString) ? DateTime.MaxValue : DateTime.Parse(tokenExpirationDateString);
                    AreSet = androidJava.CallStatic<bool>("AreSet");

					// The replacement is case-sensitive, so "a%2Fb" becomes "a/b" but "%2f" is
					// left as it is.
					if(!string.IsNullOrEmpty(RefreshToken))
					{
						//Turn every '%2F' back into the character '/'.
						RefreshToken = RefreshToken.Replace("%2F", "/");
					}
                }
            }
        }

        private class Credentials_EditorStub : ICredentials
        {
            public string AccessToken
            {
                get
                {
										return "YOUR_ACCESS_TOKEN";
                }
            }

            public string RefreshToken
            {
                get
                {
										return "YOUR_REFRESH_TOKEN";
                }
            }

            public string UserName
            {
                get
                {
					return "demo.user%company.example@gtempaccount.com";
                }
            }

            public DateTime TokenExpirationDate
            {
                get
                {
                    // DateTime.MinValue places the expiry before any real time, so an expiry check
                    // against the clock sees this token as already expired.
                    return DateTime.MinValue;
                }
            }

            public bool AreSet
            {
                get
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Set only in the constructor and never reassigned, so every property reads from the same
        /// provider.
        /// </summary>
        private ICredentials m_credentialsProvider;

        public string AccessToken
        {
            get
            {
                return m_credentialsProvider.AccessToken;
            }
        }

        public string RefreshToken
        {
            get
            {
                return m_credentialsProvider.RefreshToken;
            }
        }

        public string UserName
        {
            get
            {
                return m_credentialsProvider.UserName;
            }
        }

        public bool AreSet
        {
            get
            {
                return m_credentialsProvider.AreSet;
            }
        }

        public DateTime TokenExpirationDate
        {
            get
            {
                return m_credentialsProvider.TokenExpirationDate;
            }
        }

        public Credentials()
        {
            // Every Credentials instance uses the fixed-value provider, so AreSet is always true
            // here.
            m_credentialsProvider = new Credentials_EditorStub();
        }
    }
}
