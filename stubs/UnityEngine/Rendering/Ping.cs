// Stands in for Unity (UnityEngine): Ping, a real ICMP echo (System.Net.NetworkInformation) sent in the background.
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed partial class Ping
	{
		volatile bool m_Done;
		volatile int m_Time = -1;

		public Ping(string address)
		{
			ip = address;
			Task.Run(async () =>
			{
				try
				{
					using (var ping = new System.Net.NetworkInformation.Ping())
					{
						var reply = await ping.SendPingAsync(address, 5000);
						if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
						{
							m_Time = (int)reply.RoundtripTime;
						}
					}
				}
				catch (System.Exception)
				{
				}
				finally
				{
					m_Done = true;
				}
			});
		}

		public string ip { get; private set; }
		public bool isDone { get { return m_Done; } }

		// Round trip in milliseconds; -1 while waiting and when no answer came.
		public int time { get { return m_Done ? m_Time : -1; } }
	}
}
