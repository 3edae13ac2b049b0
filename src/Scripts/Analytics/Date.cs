/*
 * A serializable date accurate to the hour, used for analytics. It parses a day-month-year-hour
 * text form, keeps the day and hour within calendar bounds when they are set through the Day and
 * Hour properties, and renders a compact year-month-day-T-hour string. Setting Month or Year runs
 * no clamp, so a day of 31 stays 31 after Month is switched to April until correctDayChange is
 * called.
 */
using UnityEngine;

namespace RiftAnalytics {
	[System.Serializable]
	public struct Date {
		[SerializeField]
		[Range(2024, 2024)]
		private int m_iYear;
		[SerializeField]
		private eMonth m_eMonth;
		[SerializeField]
		[Range(1,31)]
		private int m_iDay;
		[SerializeField]
		[Range(0,24)]
		private int m_iHour;

		private Date(int _iYear, eMonth _eMonth, int _iDay, int _iHour) { 
			this.m_iYear = _iYear;
			this.m_eMonth = _eMonth;
			this.m_iDay = _iDay;
			this.m_iHour = _iHour;
		}

		public int Day {
			get => this.m_iDay;
			set {
				this.m_iDay = value;
				this.correctDayChange();
			}
		}
		public eMonth Month {
			get => this.m_eMonth;
			set => this.m_eMonth = value;
		}
		public int Year {
			get => this.m_iYear;
			set => this.m_iYear = value;
		}
		public int Hour {
			get => this.m_iHour;
			set {
				this.m_iHour = value;
				this.correctHourChange();
			}
		}

		/// <summary>
		/// Day, month name and year come from the first three space-separated tokens, and the hour
		/// is the text between "|" and the next ":". For example, "5 January 2024 | 14:30" gives
		/// day 5, January, 2024 and hour 14. A month token that matches no eMonth name falls back
		/// to January.
		/// </summary>
		public static Date createFromDatabaseDate(string _sDate) {
			int iHour = int.Parse(_sDate.Split("|")[1].Split(":")[0].Replace(" ", ""));
			int iDay = int.Parse(_sDate.Split(" ")[0]);
			string sMonth = _sDate.Split(" ")[1];
			eMonth eMonth = eMonth.January;
			for(int i = 0; i < Utils.getLength<eMonth>(); ++i) {
				if(sMonth == ((eMonth)i).ToString()) {
					eMonth = (eMonth)i;
					break;
				}
			} // for

			return new Date(int.Parse(_sDate.Split(" ")[2]), eMonth, iDay, iHour);
		} // createFromDatabaseDate

		/// <summary>
		/// Raises a day below 1 to 1, then caps it at 30, at 29 for February in every year, or at
		/// 31.
		/// </summary>
		public void correctDayChange() {
			if (this.m_iDay < 1) {
				this.m_iDay = 1;
			}

			if (this.m_eMonth == eMonth.April ||
					this.m_eMonth == eMonth.June ||
					this.m_eMonth == eMonth.September ||
					this.m_eMonth == eMonth.November) {
				if (this.m_iDay > 30) {
					this.m_iDay = 30;
				}
			} else if (this.m_eMonth == eMonth.February) {
				if (this.m_iDay > 29) {
					this.m_iDay = 29;
				}
			} else {
				if (this.m_iDay > 31) {
					this.m_iDay = 31;
				}
			}
		} // correctDayChange

		public void correctHourChange() {
			this.m_iHour = Mathf.Clamp(this.m_iHour, 0, 23);
		}

		/// <summary>
		/// Zero-pads the month (enum value plus one), the day and the hour to two digits. For
		/// example, year 2024, enum value 2, day 5 and hour 9 give "20240305T09".
		/// </summary>
		public string toAmplitudeFormat() {
			string sDay = this.m_iDay.ToString();
			if (sDay.Length == 1) {
				sDay = sDay.Insert(0, "0");
			}

			string sMonth = ((int)this.m_eMonth + 1).ToString();
			if (sMonth.Length == 1) {
				sMonth = sMonth.Insert(0, "0");
			}

			string sHour = this.m_iHour.ToString();
			if (sHour.Length == 1) {
				sHour = "0" + sHour;
			}

			return string.Format("{0}{1}{2}T{3}", this.m_iYear, sMonth, sDay, sHour);
		}

		public override string ToString() {
			return string.Format("Day: {0}, Month: {1}, Year: {2}, Hour: {3}", this.m_iDay, this.m_eMonth, this.m_iYear, this.m_iHour);
		}
	}
}
