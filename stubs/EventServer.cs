// Stand-in for the robot controller's event server: calls the subscribers of an attribute when
// the simulated controller changes it. It simulates; it is not the controller.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl
{
	internal delegate void EventServerHandler(EventServerMsg msg);

	/// <summary>
	/// The message a subscriber gets; the subscribers read nothing from it.
	/// </summary>
	internal class EventServerMsg
	{
	}

	/// <summary>
	/// A wish to be called when an attribute of a url changes.
	/// </summary>
	internal class DataSubscription
	{
		internal string _attribute;
		internal EventServerHandler _handler;

		public DataSubscription(string url, string attribute, string parameter, bool polled, EventServerHandler handler, uint interval)
		{
			_attribute = attribute;
			_handler = handler;
		}
	}

	internal class EventServer
	{
		static List<DataSubscription> _subscriptions = new List<DataSubscription>();

		public static EventServer CreateEventServer()
		{
			return new EventServer();
		}

		public void Subscribe(ref DataSubscription subscription)
		{
			lock (_subscriptions)
			{
				_subscriptions.Add(subscription);
			}
		}

		public void Unsubscribe(DataSubscription subscription)
		{
			lock (_subscriptions)
			{
				_subscriptions.Remove(subscription);
			}
		}

		/// <summary>
		/// Calls the subscribers of the attribute, outside the lock so that they may read it.
		/// </summary>
		internal static void Notify(string attribute)
		{
			List<DataSubscription> subscribers;
			lock (_subscriptions)
			{
				subscribers = _subscriptions.FindAll(s => s._attribute == attribute);
			}
			foreach (DataSubscription s in subscribers)
			{
				s._handler(new EventServerMsg());
			}
		}
	}
}
