using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalroVex.CommonComponents.PyThunk.UI {
	/// <summary>
	/// A message window that a script pushes and later pops by its FormId.
	/// </summary>
	public class MsgForm : Form {
		Label _prompt;

		public MsgForm() {
			FormId = Guid.NewGuid();
			ClientSize = new Size(400, 150);
			StartPosition = FormStartPosition.CenterScreen;
			_prompt = new Label() {
				AutoSize = false,
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleCenter,
				Font = new Font("Ariel", 12)
			};
			Controls.Add(_prompt);
		}

		public Guid FormId { get; private set; }

		public string FormTitle {
			get { return Text; }
			set { Text = value; }
		}

		public string Prompt {
			get { return _prompt.Text; }
			set { _prompt.Text = value; }
		}
	}
}
