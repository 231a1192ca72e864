// Stand-in for PaperPlaneTools' native alert dialog (PaperPlaneTools; not the real library): the alert
// keeps its texts and handlers; Show writes it to the log. There is no native dialog to dismiss it.
using System;
using UnityEngine;

namespace PaperPlaneTools
{
	public class Alert
	{
		public readonly string title;
		public readonly string message;
		public string positiveButton;
		public Action onPositive;
		public Action onDismiss;

		public Alert(string title, string message)
		{
			this.title = title;
			this.message = message;
		}

		public Alert SetPositiveButton(string label, Action handler)
		{
			positiveButton = label;
			onPositive = handler;
			return this;
		}

		public Alert SetOnDismiss(Action handler)
		{
			onDismiss = handler;
			return this;
		}

		public void Show() { Debug.Log(string.Format("Alert: {0}: {1} [{2}]", title, message, positiveButton)); }
	}
}
