/*
 * Starts the books manager's BRebuildIndex on a new thread once the form is on screen. A 100 ms UI
 * timer polls BGetIndexingProgress into the bar and closes the form on the first tick after that
 * thread has ended. Cancel only calls BBreakIndexing, so the form waits for the rebuild to return
 * before it closes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CommonModule
{
    /// <summary>
    /// Rebuilds the book's index on a worker thread, shows its progress and closes itself when the
    /// rebuild ends; "Anuluj" breaks the rebuild off. The caller holds
    /// NativeMethods.SynchronisationObject while the dialog is shown, so the dialog takes no lock.
    /// </summary>
    public class RebuildIndexDialog : Form
    {
        private readonly CommonBooksManager _booksManager;
        private readonly ProgressBar _progressBar = new ProgressBar();
        private readonly Button _cancelButton = new Button();
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Assigned in OnShown before the timer starts, so OnTimerTick never reads it unset.
        /// </summary>
        private Thread _worker;

        public RebuildIndexDialog(CommonBooksManager booksManager)
        {
            _booksManager = booksManager;
            Text = "Przebudowa indeksu";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Without a close box, the usual way to close the form is OnTimerTick, after the
            // worker has finished.
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 80);
            _progressBar.SetBounds(10, 10, 300, 23);
            _cancelButton.SetBounds(235, 45, 75, 25);
            _cancelButton.Text = "Anuluj";
            // This does not close the form; it only asks the manager to stop.
            _cancelButton.Click += (sender, e) => _booksManager.BBreakIndexing();
            Controls.Add(_progressBar);
            Controls.Add(_cancelButton);
            _timer.Interval = 100;
            _timer.Tick += OnTimerTick;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // A new Thread is a foreground thread by default.
            _worker = new Thread(_booksManager.BRebuildIndex);
            _worker.Start();
            _timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Only the two positions are used; the type that comes back by ref is ignored.
            int type = 0, position = 0, maxPosition = 0;
            if (_booksManager.BGetIndexingProgress(ref type, ref position, ref maxPosition))
            {
                // Setting Value above Maximum throws, so both values are clamped. For example,
                // maxPosition 0 and position 5 give Maximum 1 and Value 1.
                _progressBar.Maximum = Math.Max(maxPosition, 1);
                _progressBar.Value = Math.Min(position, _progressBar.Maximum);
            }
            // Progress is read first, so the last reported position is drawn before the form
            // closes. Disposing the timer stops further ticks on a closed form.
            if (!_worker.IsAlive)
            {
                _timer.Dispose();
                Close();
            }
        }
    }
}
