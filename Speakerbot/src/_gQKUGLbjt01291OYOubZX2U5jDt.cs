/*
 * Models one phrase entry, which is text tied to an event type with a numeric weight and an on/off
 * flag, stored in JSON under the lowercase keys shown. The Weight, String and Enabled setters go
 * through ChangeNotifier.SetProperty with the PropertyChanged handlers, while Type is written
 * straight to its field. JSON loading can use the parameterless constructor, and the other
 * constructor fills all four values through their setters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Speaker.bot.Enums;

namespace Speaker.bot.Models
{
    public class WeightedPhrase : INotifyPropertyChanged
    {
        [JsonProperty("type")]
        public EventString Type
        {
            get
            {
                return _type;
            }
            // This setter raises no notification itself, so PropertyChanged listeners are not told
            // when only Type changes.
            set
            {
                _type = value;
            }
        }

        [JsonProperty("weight")]
        public float Weight
        {
            get
            {
                return _weight;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ChangeNotifier.SetProperty(this, ref _weight, value, PropertyChanged, Module.s<string>(1388957272));
            }
        }

        [JsonProperty("string")]
        public string String
        {
            get
            {
                return _text;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ChangeNotifier.SetProperty(this, ref _text, value, PropertyChanged, Module.q<string>(-2121895225));
            }
        }

        [JsonProperty("enabled")]
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ChangeNotifier.SetProperty(this, ref _enabled, value, PropertyChanged, Module.t<string>(501974646));
            }
        }

        public WeightedPhrase()
        {
        }

        public WeightedPhrase(EventString type, float weight, string text, bool enabled = true)
        {
            // Assigning through the properties sends the last three values through the same
            // ChangeNotifier path as later edits do.
            Type = type;
            Weight = weight;
            String = text;
            Enabled = enabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private EventString _type;

        private float _weight;

        private string _text;

        /// <summary>
        /// Starts true, so an object built by the parameterless constructor, or loaded from JSON
        /// with no "enabled" key, counts as enabled.
        /// </summary>
        private bool _enabled = true;
    }
}
