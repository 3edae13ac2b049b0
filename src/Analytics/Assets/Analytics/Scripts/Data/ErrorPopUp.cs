/*
 * Shows and hides a popup; the scrollbar is set to 1 one frame after opening and back to 0 on
 * closing.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RiftAnalytics
{
	public class ErrorPopUp : MonoBehaviour
	{
		[SerializeField] private Scrollbar m_oScrollBar;

		public void open()
		{
			// Activation comes before StartCoroutine because a coroutine can only start on an
			// active GameObject.
			gameObject.SetActive(true);

			StartCoroutine(openCoroutine());
		}

		IEnumerator openCoroutine()
		{
			yield return null;

			m_oScrollBar.value = 1;
		}

		public void close()
		{
			gameObject.SetActive(false);

			m_oScrollBar.value = 0;
		}
	}
}
