/*
 * Lists the lights of a LightCalibrationService and shows the selected light's percent to integer
 * mapping in steps of ten. It also loads a calibration file into that light. Selected reads
 * service.Lights by list index, so Attach must run first, and list rows line up with
 * service.Lights because Attach fills the list in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.Welravik.Server.Services.LightCalibration;

namespace SOLRENEX.Welravik.Server.Controls
{
  /// <summary>
  /// The "Light calibration" tab: the calibrated lights, loading a calibration file into one,
  /// and the percent to value mapping of the selected light
  /// </summary>
  public class LightCalibrationControl : UserControl
  {
    LightCalibrationService service;

    ListBox listLights = new ListBox() { Location = new Point(3, 3), Size = new Size(250, 300) };
    Button buttonLoad = new Button() { Text = "Load calibration...", Location = new Point(3, 310), Width = 250 };
    DataGridView grid = new DataGridView()
    {
      Location = new Point(263, 3),
      Size = new Size(250, 330),
      ReadOnly = true,
      AllowUserToAddRows = false,
      RowHeadersVisible = false,
      AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
    };

    public LightCalibrationControl()
    {
      grid.Columns.Add("percent", "Percent");
      grid.Columns.Add("value", "Value");
      Controls.AddRange(new Control[] { listLights, buttonLoad, grid });
      listLights.SelectedIndexChanged += (sender, e) => ShowMapping();
      buttonLoad.Click += buttonLoad_Click;
    }

    public void Attach(LightCalibrationService service)
    {
      this.service = service;
      // Each light is cast to Property for its name; a light that is not a Property throws
      // InvalidCastException here.
      foreach (var light in service.Lights)
        listLights.Items.Add(((Property)light).Name);
      // Selecting the first row raises SelectedIndexChanged, which fills the grid for that light.
      if (listLights.Items.Count > 0)
        listLights.SelectedIndex = 0;
    }

    ICalibratedLight Selected
    {
      get { return listLights.SelectedIndex < 0 ? null : service.Lights[listLights.SelectedIndex]; }
    }

    void ShowMapping()
    {
      grid.Rows.Clear();
      var calibration = Selected == null ? null : Selected.GetCalibration();
      if (calibration == null)
        return;
      // Eleven rows, for 0, 10, ... 100, each holding the value that PercentToInt gives.
      for (int percent = 0; percent <= 100; percent += 10)
        grid.Rows.Add(percent, calibration.PercentToInt(percent));
    }

    void buttonLoad_Click(object sender, EventArgs e)
    {
      if (Selected == null)
        return;
      var dialog = new OpenFileDialog() { Title = "Light calibration file" };
      if (dialog.ShowDialog() != DialogResult.OK)
        return;

      var calibration = new LightCalibration(dialog.FileName);
      // A null from GetData counts as unreadable, and the light keeps its current calibration.
      if (calibration.GetData() == null)
      {
        MessageBox.Show(string.Format("Can not read the calibration: {0}", dialog.FileName), "Light calibration", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      Selected.SetCalibration(calibration);
      // The grid is redrawn here because setting a calibration raises no list event.
      ShowMapping();
    }
  }
}
