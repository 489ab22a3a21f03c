// Stands in for the Amplitude analytics SDK: first declarations; the Amplitude stand-in files fill them.
namespace AmplitudeSDK { }
public partial class Amplitude { }
