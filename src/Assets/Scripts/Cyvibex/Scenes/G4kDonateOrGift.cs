namespace Cyvibex.Scenes
{
	/// <summary>
	/// The heart (donate) and gift buttons of God4Kids: both open the lab scene, asking for a donation or not
	/// </summary>
	public static class G4kDonateOrGift
	{
		public static void ShowDonateOrGiftScreen(bool isDonate)
		{
			// This must be set before loading, so the lab scene reads the chosen mode.
			LabScene.DonationMode = isDonate;
			CyvibexController.LoadLabScene();
		}
	}
}
