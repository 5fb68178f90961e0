using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Licensemanager.Tests
{
    public class LicenseManagerTests
    {
        [Fact]
        public void MainWindowListsTheProductAsNotActivated()
        {
            using (var main = new LicenseManager())
            {
                var row = Ui.Get<DataGridView>(main, "grid").Rows.Cast<DataGridViewRow>().Single();
                Assert.Equal(new object[] { "CNC-Studio", "Not activated", "Not activated" },
                    row.Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            }
        }

        [Fact]
        public void ManageOpensManageFormForTheProductWithOnlyTheUnactivatedJobsEnabled()
        {
            using (var main = new LicenseManager())
            {
                main.Show();
                Ui.Run<ManageForm>(() => Ui.Click(main, "btnManage"), form =>
                {
                    Assert.Equal("Manage license – CNC-Studio", form.Text);
                    Assert.Equal("Not activated", Ui.Get<Label>(form, "lblLic").Text);
                    var enabled = new[] { "btnActivate", "btnDeactivate", "btnTrial", "btnReq", "btnDReq", "btnOfflineAct" }
                        .Where(b => Ui.Get<Button>(form, b).Enabled);
                    Assert.Equal(new[] { "btnActivate", "btnTrial", "btnReq", "btnOfflineAct" }, enabled);
                });
            }
        }
    }
}
