/*
 * Holds an OAuth token set that Newtonsoft.Json reads and writes under the "refreshToken",
 * "accessToken" and "expiresIn" keys, while the client id, secret and expiry moment stay out of
 * the JSON. Each stored property's setter hands its backing field by reference, the new value and
 * this object's PropertyChanged handlers to ChangeNotifier.SetProperty, so bound listeners can
 * follow changes. One shared object sits in the static Instance field.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Speaker.bot.Models
{
    public class OAuthTokens : INotifyPropertyChanged
    {
        [JsonProperty("refreshToken")]
        public string RefreshToken
        {
            get
            {
                return _refreshToken;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ChangeNotifier.SetProperty(this, ref _refreshToken, value, PropertyChanged, Module.s<string>(-434881383));
            }
        }

        [JsonProperty("accessToken")]
        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ChangeNotifier.SetProperty(this, ref _accessToken, value, PropertyChanged, Module.t<string>(43689309));
            }
        }

        /// <summary>
        /// Kept as the raw number read from JSON; nothing in this class turns it into ExpiresAt.
        /// </summary>
        [JsonProperty("expiresIn")]
        public long ExpiresIn
        {
            get
            {
                return _expiresIn;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ChangeNotifier.SetProperty(this, ref _expiresIn, value, PropertyChanged, Module.p<string>(1455582463));
            }
        }

        public OAuthTokens()
        {
        }

        // The OAuth session's other members, as the log-in clients read them (SessionInfo, Channel2); not stored.
        [JsonIgnore]
        public string ClientId { get; set; }

        [JsonIgnore]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Set independently of ExpiresIn; neither property updates the other here.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset ExpiresAt { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _refreshToken;

        private string _accessToken;

        private long _expiresIn;

        /// <summary>
        /// Created once when the type is first used, so every caller of Instance reads and changes
        /// the same tokens.
        /// </summary>
        [JsonIgnore]
        internal static OAuthTokens Instance = new OAuthTokens();
    }
}
