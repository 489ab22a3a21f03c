
/*
 * Declares an empty event class with no fields or behaviour.
 */
using Cyvibex.Models.Tasks;
using Cyvibex.Net;
namespace Cyvibex.Events
{
	public class TEvent
	{
	}
}
