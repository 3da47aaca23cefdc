/*
 * A concrete UnityEvent subclass that passes one ulong client id to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Data
{
	public class ClientIdEvent : UnityEvent<ulong> { }
}
