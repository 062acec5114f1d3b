/*
 * Holds a display label with an optional Guid and a primary flag, plus one shared Default entry
 * whose Id is null.
 */
using System;
using NAudio.CoreAudioApi;

    public class Label
    {
        public string    Name { get; set; }
        public Guid?     Id   { get; set; }
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Non-primary labels get a suffix, so Name "Speakers" with IsPrimary false prints
        /// "Speakers (unplugged)".
        /// </summary>
        public override string ToString() =>
            Concatenate(Name, IsPrimary ? "" : " (unplugged)");

        public static Label Default => defaultInstance;

        public static readonly Label defaultInstance = 
            new Label {Name = "Default", Id = null, IsPrimary = true};

        internal static string Concatenate(string first, string second) =>
            first + second;
    }
