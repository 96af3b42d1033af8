/*
 * Spawns prefabs with a NetObject attached and relays string messages between coop peers. Locally
 * created objects register with App.coop and get a net id, which later messages and the destroy
 * notice use. Objects built from the network keep id 0. Incoming messages pass through the
 * setParent handling first, then go to a receiver chosen at creation.
 */
using pellavel.unity;
using pellavel;
using pellavel.utils;
using UnityEngine;

namespace rpg.gameobject
{
	//--------------------------------------------------------------------------------
	public class NetObject : MonoBehaviour {
		public interface IMessage {
			void							OnMessage(string message, object param);
		}

		int m_netID								= 0;
		IMessage m_messageReceiver;

		//-------------------------------------------------------------
		public bool isCoop						{ get { return App.isCoop; } }

		//-------------------------------------------------------------
		static T CreateInt<T>(string prefab, Vector3 pos, Quaternion rot, bool fromNet) where T : MonoBehaviour {
			T createdT							= ResourceHelper.Create<T>(prefab, pos, rot);
			if (!createdT) {
				return null;
			}
			NetObject created					= createdT as NetObject;
			if (!created) {
				created							= createdT.GetComponent<NetObject>();
			}
			if (!created) {
				created							= createdT.gameObject.AddComponent<NetObject>();
			}
			// The receiver is the spawned component if it implements IMessage, otherwise this
			// NetObject if its own type implements it; it can also stay null.
			created.m_messageReceiver			= createdT as IMessage;
			if (created.m_messageReceiver == null) {
				created.m_messageReceiver		= created as IMessage;
			}
			// Only locally created objects in coop are announced; copies made from the network are
			// not re-announced.
			if (App.isCoop && !fromNet) {
				created.m_netID					= App.coop.SendCreateGameObject(prefab, pos, rot);
			}
			return createdT;
		}

		//-------------------------------------------------------------
		public static T Create<T>(string prefab, Vector3 pos, Quaternion rot) where T : MonoBehaviour {
			return CreateInt<T>(prefab, pos, rot, false);
		}

		//-------------------------------------------------------------
		public static NetObject CreateFromNet(string prefab, Vector3 pos, Quaternion rot) {
			MonoBehaviour created				=  CreateInt<MonoBehaviour>(prefab, pos, rot, true);
			return created ? created.GetComponent<NetObject>() : null;
		}

		//-------------------------------------------------------------
		public void SetParent(string loid) {
			// Applied locally, then sent to peers, whose OnMessage applies the same parent.
			DoSetParent(loid);
			SendNetMessage("setParent", loid);
		}

		//-------------------------------------------------------------
		public void OnMessage(string message, object param) {
			switch (message) {
			case "setParent": {
				string loid						= param as string;
				if (!string.IsNullOrEmpty(loid)) {
					DoSetParent(loid);
				}
				break;
			}}
			if (m_messageReceiver != null) {
				m_messageReceiver.OnMessage(message, param);
			}
		}

		//-------------------------------------------------------------
		public void SendNetMessage(string message, object param = null) {
			if (isCoop) {
				App.coop.SendGameObjectMessage(m_netID, message, param);
			}
		}

		//-------------------------------------------------------------
		protected virtual void OnDestroy() {
			// Only objects holding a net id, meaning ones announced from here, send a destroy
			// notice.
			if (isCoop && m_netID != 0) {
				App.coop.SendDestroyGameObject(m_netID);
			}
		}

		//-------------------------------------------------------------
		void DoSetParent(string loid) {
			GameItemObject p					= GameItemObject.GetByLOID(loid);
			if (p) {
				// Reparents while keeping the world position; an unknown LOID is ignored.
				transform.SetParent(p.transform, true);
			}
		}
    }
}
