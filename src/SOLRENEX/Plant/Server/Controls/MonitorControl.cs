/*
 * Keeps a grid in step with a list of detectors, and writes the Email and SMS check box edits back
 * to them. Attach copies the list, sizes the grid, seeds the check boxes and subscribes to each
 * detector's OnSignal. Signals can arrive on other threads, so row updates are posted with
 * BeginInvoke, and only once the window handle exists. When the handle is created, every row is
 * refreshed to pick up signals that were dropped before then. Check box clicks are committed at
 * once, so each click reaches grid_CellValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SOLRENEX.Welravik.Server.Services.Monitor;

namespace SOLRENEX.Plant.Server.Controls
{
  /// <summary>
  /// The "Rules + Alerts" tab: one row per detector with its state, message and date, and the
  /// Email/SMS check boxes that choose whether its alerts are sent
  /// </summary>
  public class MonitorControl : UserControl
  {
    /// <summary>
    /// These are the column indexes of the two check box columns and must match the order in which
    /// the columns are added.
    /// </summary>
    const int EMAIL = 4, SMS = 5;

    DataGridView grid = new DataGridView()
    {
      Dock = DockStyle.Fill,
      AllowUserToAddRows = false,
      AllowUserToDeleteRows = false,
      RowHeadersVisible = false,
      AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
    };
    List<Detector> detectors = new List<Detector>();
    /// <summary>
    /// True while Attach fills the grid, so that the values it sets are not written back to the
    /// detectors.
    /// </summary>
    bool filling;

    public MonitorControl()
    {
      grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Rule", ReadOnly = true, FillWeight = 25 });
      grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "State", ReadOnly = true, FillWeight = 10 });
      grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Message", ReadOnly = true, FillWeight = 35 });
      grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Date", ReadOnly = true, FillWeight = 20 });
      grid.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Email", FillWeight = 5 });
      grid.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "SMS", FillWeight = 5 });
      Controls.Add(grid);

      // A check box change is not committed until the cell is left, and committing it as soon as
      // it is dirty makes CellValueChanged fire on every click.
      grid.CurrentCellDirtyStateChanged += (sender, e) =>
      {
        if (grid.IsCurrentCellDirty)
          grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
      };
      grid.CellValueChanged += grid_CellValueChanged;
      // BeginInvokeIfCreated drops signals that arrive before the handle exists, and this full
      // refresh covers them.
      HandleCreated += (sender, e) => detectors.ForEach(UpdateRow);
    }

    public void Attach(IDetectorList list)
    {
      filling = true;
      // The grid row index equals the detector's position in this copy of the list.
      detectors = list.ToList();
      // Setting RowCount creates empty rows, because the grid is not data-bound.
      grid.RowCount = detectors.Count;
      for (int i = 0; i < detectors.Count; i++)
      {
        var row = grid.Rows[i];
        row.Cells[EMAIL].Value = detectors[i].Email;
        row.Cells[SMS].Value = detectors[i].Sms;
        UpdateRow(detectors[i]);
        detectors[i].OnSignal += (Detector d) => BeginInvokeIfCreated(() => UpdateRow(d));
      }
      filling = false;
    }

    void BeginInvokeIfCreated(MethodInvoker mi)
    {
      // BeginInvoke throws without a window handle, so updates that come earlier are skipped.
      if (IsHandleCreated)
        BeginInvoke(mi);
    }

    void UpdateRow(Detector d)
    {
      // The detector must be in the current list; otherwise IndexOf gives -1 and the row lookup
      // throws.
      var row = grid.Rows[detectors.IndexOf(d)];
      row.Cells[0].Value = d.Caption;
      row.Cells[1].Value = d.StateToString();
      row.Cells[2].Value = d.GetMessage();
      // A default DateTime means no date, and it is shown as an empty cell.
      row.Cells[3].Value = d.Date == default(DateTime) ? string.Empty : d.Date.ToString();
      row.DefaultCellStyle.BackColor = d.GetColor();
    }

    void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      // Header clicks give RowIndex -1, and they are ignored here together with the edits made by
      // Attach.
      if (filling || e.RowIndex < 0 || e.RowIndex >= detectors.Count)
        return;
      // true.Equals treats a null or unchecked cell as false.
      var value = true.Equals(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
      if (e.ColumnIndex == EMAIL)
        detectors[e.RowIndex].Email = value;
      if (e.ColumnIndex == SMS)
        detectors[e.RowIndex].Sms = value;
    }
  }
}
