/*
 * Three profanity filter modes valued 0 to 2; default(ProfanityFilterMode) is Disabled.
 */
using Speaker.Enums;

public enum ProfanityFilterMode {
    Disabled,
    Strip,
    YeetAll
}
