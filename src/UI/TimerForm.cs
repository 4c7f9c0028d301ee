/*
 * Shows a topmost countdown form with a large remaining-time label above a prompt, either as a
 * 500-pixel window or borderless across the primary screen. A one-second WinForms timer, started
 * when the form loads, counts the display down and closes the form when the count ends, while a
 * key press closes it early if the form is dismissable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalroVex.CommonComponents.PyThunk.UI {
	internal class TimerForm : Form {
		/// <summary>
		/// Decides both whether a key press closes the form and, in windowed mode, whether the
		/// title-bar control box is shown.
		/// </summary>
		bool _dismissable;
		Panel _topPanel;
		Panel _bottomPanel;

		public TimerForm(int delay, bool windowed = true, bool dismissable = true, string prompt="hello cruel world 0123456789 0123456789 0123456789 0123456789") {
			// I know I know... somebody ought to make this generic.
			// But we simply have more pressing things to do.
			// looks like AbstractModalForm does an ok job;

			_dismissable = dismissable;

			this.KeyPress += (s, a) => {
				if (_dismissable) {
					this.Close();
				}
			};

			SuspendLayout();

			int timerFontSize = 64;
			int formWidth = 500;

			// Full-screen mode enlarges the timer digits from 64 to 380 points.
			if (!windowed) {
				timerFontSize = 380;
				formWidth = 250;
			}

			Label lbl;
			Label msg;

			if (windowed) {
				WindowState = FormWindowState.Normal;
				FormBorderStyle = FormBorderStyle.FixedSingle;

				ControlBox = _dismissable ? true : false;

				ClientSize = new Size(500, 500);
				TopMost = true;

				lbl = new Label() {
					AutoSize = false,
					TextAlign = ContentAlignment.BottomCenter,
					Dock = DockStyle.Fill,
					Text = "--.--",
					Font = new Font("Arial", timerFontSize)
				};

				msg = new Label() {
					AutoSize = false,
					TextAlign = ContentAlignment.TopCenter,
					Dock = DockStyle.Fill,
					Text = prompt,
					Font = new Font("Arial", 24)
				};

				_topPanel = new Panel() {
					Anchor = AnchorStyles.Top | AnchorStyles.Left,
					Dock = DockStyle.Top,
					Size = new Size(formWidth, 250)
				};

				_bottomPanel = new Panel() {
					Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
					Dock = DockStyle.Bottom,
					Size = new Size(formWidth, 250)
				};

				Text = "Autopilot Timer";
			}
			else {
				WindowState = FormWindowState.Normal;
				FormBorderStyle = FormBorderStyle.None;
				Bounds = Screen.PrimaryScreen.Bounds;

				TopMost = true;

				lbl = new Label() {
					AutoSize = false,
					TextAlign = ContentAlignment.MiddleCenter,
					Dock = DockStyle.Fill,
					Text = "--.--",
					Font = new Font("Arial", timerFontSize)
				};

				msg = new Label() {
					AutoSize = false,
					TextAlign = ContentAlignment.MiddleCenter,
					Dock = DockStyle.Fill,
					Text = prompt,
					Font = new Font("Arial", 64)
				};

				// Each panel takes half the screen height, with the timer on top and the prompt
				// below.
				_topPanel = new Panel() {
					Anchor = AnchorStyles.Top | AnchorStyles.Left,
					Dock = DockStyle.Top,
					Size = new Size(Bounds.Width, Bounds.Height / 2)
				};

				_bottomPanel = new Panel() {
					Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
					Dock = DockStyle.Bottom,
					Size = new Size(Bounds.Width, Bounds.Height / 2)
				};
			}

			_topPanel.Controls.Add(lbl);
			_bottomPanel.Controls.Add(msg);

			this.Controls.Add(_topPanel);
			this.Controls.Add(_bottomPanel);

			ResumeLayout();

			Load += (s, a) => {
				// The tick handlers capture this local, so the count carries over from one tick to
				// the next.
				int elapsedSeconds = 0;

				var timer = new Timer() {
					Interval = 1000
				};

				timer.Tick += (sender, args) => {
					// A WinForms Timer raises Tick on the thread that created it, so this branch
					// runs the same update through Invoke only when the label belongs to another
					// thread.
					if (lbl.InvokeRequired) {
						// bummer, redundant code; this is dues to anonymous function inline into invoke delegate
						lbl.Invoke((MethodInvoker)(() => {
							// timer becomes invalid here
							TimeSpan t = new TimeSpan(0, 0, delay);
							TimeSpan e = new TimeSpan(0, 0, ++elapsedSeconds);
							if ((delay - elapsedSeconds) / 60 >= 60)
								lbl.Text = (t - e).ToString(@"hh\:mm\:ss");
							else
								lbl.Text = (t - e).ToString(@"mm\:ss");
							if (elapsedSeconds == (delay - 1)) {
								this.Close();
							}
						}));

						return;
					}

					TimeSpan time = new TimeSpan(0, 0, delay);
					TimeSpan elapsed = new TimeSpan(0, 0, ++elapsedSeconds);
					// The format switches once an hour or more remains. With delay 7200, the first
					// tick gives 7199 / 60 = 119, so the label reads 01:59:59. With delay 600 it
					// gives 599 / 60 = 9, so the label reads 09:59.
					if ((delay - elapsedSeconds) / 60 >= 60)
						lbl.Text = (time - elapsed).ToString(@"hh\:mm\:ss");
					else
						lbl.Text = (time - elapsed).ToString(@"mm\:ss");
					// With delay 5, the fifth tick makes elapsedSeconds 5, which shows 00:00 and
					// closes the form about five seconds after load.
					if (elapsedSeconds == delay) {
						this.Close();
					}
				};

				timer.Start();
				// The timer stops with the form; else it keeps ticking into the closed form.
				FormClosed += (cs, ca) => timer.Dispose();
			};

			FormClosed += (s, a) => {
				// just put this a dummy landing spot for a breakpoint;
			};
		}

		void InitializeComponent() {
			SuspendLayout();
			ClientSize = new System.Drawing.Size(292, 253);
			Name = "TimerForm";
			ResumeLayout(false);
		}
	}
}
