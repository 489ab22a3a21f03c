// Stands in for the Firebase SDK: first declarations; the Firebase stand-in files fill them.
namespace Firebase
{
	public partial class FirebaseApp { }
}
namespace Firebase.Auth
{
	public partial class FirebaseAuth { }
	public partial class FirebaseUser { }
	public partial class Credential { }
	public partial class UserProfile { }
}
namespace Firebase.Database
{
	public partial class FirebaseDatabase { }
	public partial class DatabaseReference { }
	public partial class DataSnapshot { }
	public partial class ValueChangedEventArgs : System.EventArgs { }
	public partial class ChildChangedEventArgs : System.EventArgs { }
}
namespace Firebase.Extensions
{
	public static partial class TaskExtension { }
}
namespace Firebase.DynamicLinks
{
	public static partial class DynamicLinks { }
}
namespace Firebase.Crashlytics
{
	public static partial class Crashlytics { }
}
