// Stand-in for Unity's Animator (the engine is absent): no clips, no animation events; it keeps the state last played among the states the host gives.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// the controller's states on the base layer (layer 0), given by the host
		public List<string> states = new List<string>();
		public string currentState { get; private set; }

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int i = 0; i < 8; i++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			return (int)~crc;
		}
		public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
		public bool HasState(int layerIndex, int stateID) { return layerIndex == 0 && Find(stateID) != null; }
		public void Play(int stateNameHash) { GoTo(Find(stateNameHash)); }
		public void Play(string stateName) { Play(StringToHash(stateName)); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName)); }
		public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(StringToHash(stateName)); }

		string Find(int hash)
		{
			return states.Find(s => StringToHash(s) == hash || StringToHash("Base Layer." + s) == hash);
		}
		void GoTo(string state)
		{
			if (state == null) Debug.LogWarning("Animator.GotoState: State could not be found");
			else currentState = state;
		}
	}
}
