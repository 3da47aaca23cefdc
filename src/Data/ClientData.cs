/*
 * Holds one client's network id, Steam id and nickname. The id-only constructor sets steamId to
 * zero and nickname to empty.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;

namespace Data
{
	public class ClientData
	{
		public ulong clientId { get; private set; }
		public ulong steamId { get; private set; }
		public string nickname;

		public ClientData(ulong clientId)
		{
			this.clientId = clientId;
			this.steamId = 0;
			nickname = "";
		}

		public ClientData(ulong clientId, ulong steamId, string nickname) 
		{
			this.clientId = clientId;
			this.steamId = steamId;
			this.nickname = nickname;
		}

		public override string ToString() 
		{
			// Formats as [clientId : steamId : nickname], for example [3 : 0 : ] after the id-only
			// constructor.
			return "[" + clientId + " : " + steamId + " : " + nickname + "]";
		}
	}
}
