// Stands in for the StreamingAudioSourceInterop native audio plug-in: first declaration; its stand-in file fills it.
public partial class StreamingAudioSourceInterop { }
