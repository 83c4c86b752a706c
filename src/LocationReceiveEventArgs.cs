using System;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 位置情報を受信したときのイベントデータ
	/// </summary>
	public class LocationReceiveEventArgs : EventArgs 
	{
		private string m_postalCode;
		private string m_latitude;
		private string m_longitude;

		/// <summary>
		/// 郵便番号
		/// </summary>
		public string PostalCode
		{
			get { return m_postalCode; }
		}

		/// <summary>
		/// 緯度
		/// </summary>
		public string Latitude
		{
			get { return m_latitude; }
		}

		/// <summary>
		/// 経度
		/// </summary>
		public string Longitude
		{
			get { return m_longitude; }
		}

		/// <summary>
		/// LocationReceiveEventArgs クラスのコンストラクタ
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="postalCode">郵便番号</param>
		public LocationReceiveEventArgs(string latitude, string longitude, string postalCode)
		{
			// Parameter order is latitude, longitude, postalCode. The strings are stored unchecked
			// and are read-only afterwards.
			m_latitude = latitude;
			m_longitude = longitude;
			m_postalCode = postalCode;
		}
	}
}
