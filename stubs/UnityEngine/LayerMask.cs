// Stand-in for the Unity engine: LayerMask and the project's layer names (unknown names get the next free user layer).
namespace UnityEngine
{
	public struct LayerMask
	{
		static string[] s_Names = new string[32];
		static int s_NextUserLayer = 8;

		int m_Mask;

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
		}

		public int value
		{
			get { return m_Mask; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_Names.Length; i++)
			{
				if (s_Names[i] == layerName)
				{
					return i;
				}
			}
			if (string.IsNullOrEmpty(layerName) || s_NextUserLayer >= 32)
			{
				return -1;
			}
			s_Names[s_NextUserLayer] = layerName;
			return s_NextUserLayer++;
		}
	}
}
