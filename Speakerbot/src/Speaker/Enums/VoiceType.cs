namespace Speaker.Enums
{
    /// <summary>
    /// The TTS engines (missing from the first commit; written from its callers). The numbers are the ones stored in
    /// old settings files: the version 6 to 7 migration reads ids 0 to 10 with 1 left out, in the order that
    /// SpeechService connects the engines.
    /// </summary>
    public enum VoiceType
    {
        Windows = 0,
        Amazon = 2,
        Google = 3,
        IBM_Watson = 4,
        Azure = 5,
        Acapela = 6,
        AllaVel = 7,
        MideMex = 8,
        TalteNo = 9,
        ElevenLabs = 10,
    }
}
