// Stands in for the OneSignal push SDK: first declarations; the OneSignal stand-in files fill them.
public partial class OneSignal { }
