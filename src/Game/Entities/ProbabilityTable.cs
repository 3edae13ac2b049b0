/*
 * Picks one of four columns at random, with weights from a row chosen by m_fRowProgression. Rows
 * are ordered by their m_fProb thresholds, and the progression picks the neighbouring pair that
 * brackets it. getColumn uses the lower row of that pair, while getColumnWithProbInterpolated
 * blends the two rows' weights first.
 */
using UnityEngine;
using System.Collections.Generic;


public class ProbabilityTable : MonoBehaviour {

	[System.Serializable]
	public class TableRow {

		[Range(0,2)]
		public float m_fProb;
		[Range(0, 1)]
		public float m_f1;
		[Range(0, 1)]
		public float m_f2;
		[Range(0, 1)]
		public float m_f3;
		[Range(0, 1)]
		public float m_f4;

		/// <summary>
		/// Adds the weights in column order and returns the first column whose running total
		/// exceeds one random value. With weights 0.2, 0.3, 0.5, 0 and a value of 0.4, the totals
		/// are 0.2 and then 0.5, so column 1 wins. A value not below the full sum falls back to
		/// column 0.
		/// </summary>
		public int getColumnWithProb() {

			float l_fValue = RandomUtils.value("NODE", "[ProbabilityTable] column probbability");
			float l_fAcum = 0;
			for(int c = 0; c < getCount(); ++c) {
				l_fAcum += getProbIndex(c);
				if(l_fValue < l_fAcum) {
					return c;
				}
			}

			return 0;
		}

		public float getProbIndex(int _iIndex) {
			if(_iIndex == 0)return m_f1;
			if (_iIndex == 1) return m_f2;
			if (_iIndex == 2) return m_f3;
			if (_iIndex == 3) return m_f4;

			return 0;
		}

		public void setProbIndex(int _iIndex, float _fProb) {
			if (_iIndex == 0)m_f1 = _fProb;
			if (_iIndex == 1) m_f2 = _fProb;
			if (_iIndex == 2) m_f3 = _fProb;
			if (_iIndex == 3) m_f4 = _fProb;
		}

		public int getCount() {
			return 4;
		}

	}

	public List<TableRow> m_aoTableRows;
	[System.NonSerialized]
	public float m_fRowProgression = -1;

	/// <summary>
	/// Returns the lower index of the first neighbouring pair whose thresholds bracket
	/// m_fRowProgression. It returns 0 when no pair does or there are fewer than two rows.
	/// </summary>
	private int getRow() {

		for (int c = 1; c < m_aoTableRows.Count; ++c) {
			if (Utils.isBetween(m_fRowProgression, m_aoTableRows[c - 1].m_fProb, m_aoTableRows[c].m_fProb)) {
				return c - 1;
			}
		}
		return 0;
	}


	public int getColumn() {

		int l_iRow = getRow();

		for (int c = 0; c < m_aoTableRows.Count; ++c) {
			if (c == l_iRow) {
				return m_aoTableRows[c].getColumnWithProb();
			}
		}

		return 0;
	}

	private List<TableRow> getRowsForInterpolation() {
		List<TableRow> l_aoResults = new List<TableRow>();

		for (int c = 1; c < m_aoTableRows.Count; ++c) {
			if (Utils.isBetween(m_fRowProgression, m_aoTableRows[c - 1].m_fProb, m_aoTableRows[c].m_fProb)) {
				l_aoResults.Add(m_aoTableRows[c - 1]);
				l_aoResults.Add(m_aoTableRows[c]);
				break;
			}
		}
		return l_aoResults;
	}


	public int getColumnWithProbInterpolated() {
		return getInterpolatedRow().getColumnWithProb();
	}

	public TableRow getInterpolatedRow() {
		List<TableRow> l_aoResults = getRowsForInterpolation();

		TableRow l_oResults = new TableRow();

		if (Utils.isNullOrEmpty(l_aoResults)) {
			// Needs at least one row. The last row object itself is returned, not a new row, so
			// changing the result changes the table.
			l_oResults = m_aoTableRows[m_aoTableRows.Count - 1];
			return l_oResults;
		} else {
			for (int c = 0; c < l_oResults.getCount(); c++) {
				// With thresholds 0.5 and 1.0 and progression 0.75, t is 0.5, so weights 0.2 and
				// 0.6 blend to 0.4. The new row's m_fProb stays 0.
				float l_fRowT = Mathf.InverseLerp(l_aoResults[0].m_fProb, l_aoResults[1].m_fProb, m_fRowProgression);
				float l_fLerpValue = Mathf.Lerp(l_aoResults[0].getProbIndex(c), l_aoResults[1].getProbIndex(c), l_fRowT);

				l_oResults.setProbIndex(c, l_fLerpValue);


			}

			return l_oResults;
		}

	}

}
