/*
 * Defines serializable argument wrappers under an empty Argument base, each holding one value of a
 * fixed shape behind a read-only property. This lets values of different shapes be handled as
 * Argument and cast back to their concrete type.
 */
using UnityEngine;

namespace RiftAnalytics
{

	[System.Serializable]
	public class Argument
	{
		public Argument() { }
	}

	[System.Serializable]
	public class ArgumentInteger : Argument
	{
		private int m_iValue;

		public ArgumentInteger(
			int _iValue) : base()
		{
			m_iValue = _iValue;
		}

		public int Value
		{
			get { return m_iValue; }
		}
	}

	[System.Serializable]
	public class ArgumentFloat : Argument
	{
		private float m_fValue;

		public ArgumentFloat(
			int _iValue) : base()
		{
			m_fValue = _iValue;
		}

		public float Value
		{
			get { return m_fValue; }
		}
	}

	[System.Serializable]
	public class ArgumentString : Argument
	{
		private string m_sValue;

		public ArgumentString(
			string _iValue) : base()
		{
			m_sValue = _iValue;
		}

		public string Value
		{
			get { return m_sValue; }
		}
	}

	[System.Serializable]
	public class ArgumentStringList : Argument
	{
		private string[] m_asValue;

		public ArgumentStringList(
			string[] _asValue) : base()
		{
			m_asValue = _asValue;
		}

		public string[] Value
		{
			get { return m_asValue; }
		}
	}

	[System.Serializable]
	public class ArgumentIntegerList : Argument
	{
		private int[] m_aiValue;

		public ArgumentIntegerList(int[] _aiValue) : base()
		{
			m_aiValue = _aiValue;
		}

		/// <summary>
		/// Fills an array with one value repeated, so (7, 3) gives [7, 7, 7]; a negative quantity
		/// is clamped to zero and yields an empty array.
		/// </summary>
		public ArgumentIntegerList(
			int _iValue,
			int _iQuantity) : base()
		{
			if (_iQuantity < 0)
				_iQuantity = 0;

			m_aiValue = new int[_iQuantity];

			for (int i = 0; i < _iQuantity; i++)
			{
				m_aiValue[i] = _iValue;
			}
		}

		public int[] Value
		{
			get { return m_aiValue; }
		}
	}

	[System.Serializable]
	public class ArgumentIntegerPairList : Argument
	{
		private Vector2Int[] m_avValue;

		public ArgumentIntegerPairList(
			int[] _aiValueX,
			int[] _aiValueY) : base()
		{
			// Mismatched lengths return early and leave Values null. Otherwise elements pair by
			// index, so X [1, 2] and Y [5, 6] give (1, 5) and (2, 6).
			if (_aiValueX.Length != _aiValueY.Length)
				return;

			int l_iLength = _aiValueX.Length;

			m_avValue = new Vector2Int[l_iLength];

			for (int i = 0; i < l_iLength; i++)
			{
				m_avValue[i] = new Vector2Int(_aiValueX[i], _aiValueY[i]);
			}
		}

		public Vector2Int[] Values
		{
			get { return m_avValue; }
		}
	}

	[System.Serializable]
	public class ArgumentStringIntegerPairList : Argument
	{
		/// <summary>
		/// Marked SerializeField so that Unity serialization considers the pairs even though the
		/// field is private.
		/// </summary>
		[SerializeField] PairData[] m_aoPair;

		public ArgumentStringIntegerPairList(
			string[] _asValueX,
			int[] _aiValueY) : base()
		{
			// Same pairing rule as ArgumentIntegerPairList: unequal lengths leave Values null, and
			// equal lengths build one PairData per index.
			if (_asValueX.Length != _aiValueY.Length)
				return;

			int l_iLength = _asValueX.Length;

			m_aoPair = new PairData[l_iLength];

			for (int i = 0; i < l_iLength; i++)
			{
				m_aoPair[i] = new PairData(_asValueX[i], _aiValueY[i]);
			}
		}

		public PairData[] Values
		{
			get { return m_aoPair; }
		}
	}

	[System.Serializable]
	public class ArgumentBool : Argument
	{
		[SerializeField]
		private bool m_bValue;

		public ArgumentBool(
			bool _bValue) : base()
		{
			m_bValue = _bValue;
		}

		public bool Value
		{
			get { return m_bValue; }
		}
	}

	/// <summary>
	/// This class and the two below carry no Serializable attribute and wrap object references
	/// instead of plain values.
	/// </summary>
	public class ArgumentMirrorOfNight : Argument
	{
		private MirrorOfNightItem m_oItem;

		public ArgumentMirrorOfNight(
			MirrorOfNightItem _oItem) : base()
		{
			m_oItem = _oItem;
		}

		public MirrorOfNightItem Item
		{
			get { return m_oItem; }
		}
	}

	public class ArgumentMapInfo : Argument
	{
		private MapInfoData m_oMapInfo;

		public ArgumentMapInfo(
			MapInfoData _oMapInfo) : base()
		{
			m_oMapInfo = _oMapInfo;
		}

		public MapInfoData MapInfo
		{
			get { return m_oMapInfo; }
		}
	}

	public class ArgumentGameObject : Argument
	{
		private GameObject m_oGO;

		public ArgumentGameObject(
			GameObject _oGO) : base()
		{
			m_oGO = _oGO;
		}

		public GameObject GameObject
		{
			get { return m_oGO; }
		}
	}

}
