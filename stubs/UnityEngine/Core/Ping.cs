// Stands in for Unity (UnityEngine): Ping: a real ICMP echo (System.Net.NetworkInformation); time in ms, -1 when it failed.
// The app names fixed public addresses; the echo goes to this machine instead (CYVIBEX_PING_TARGET, default 127.0.0.1).
using System.Net.NetworkInformation;
using System.Threading.Tasks;
namespace UnityEngine
{
	public sealed partial class Ping
	{
		readonly Task<PingReply> m_task;

		public Ping(string address)
		{
			this.ip = address;
			try
			{
				m_task = new System.Net.NetworkInformation.Ping().SendPingAsync(System.Environment.GetEnvironmentVariable("CYVIBEX_PING_TARGET") ?? "127.0.0.1", 5000);
			}
			catch (System.Exception)
			{
				m_task = Task.FromResult<PingReply>(null);
			}
		}

		public string ip { get; private set; }

		public bool isDone
		{
			get { return m_task.IsCompleted; }
		}

		public int time
		{
			get
			{
				if (!m_task.IsCompleted || m_task.IsFaulted || m_task.IsCanceled || m_task.Result == null || m_task.Result.Status != IPStatus.Success)
				{
					return -1;
				}
				return (int)m_task.Result.RoundtripTime;
			}
		}
	}
}
