/*
 * Drives the interactive ExcelFile.ExportExcel from tests by answering its dialogs with a Windows
 * Forms timer. The form holding a combo box that shows contacts.xlsx is handed to the test's
 * answer, and every other visible form is closed. One test picks a file and checks its cells, and
 * the other cancels and checks that nothing was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PhoneBook;
using Xunit;

namespace PhoneBook.Tests
{
    public class ExportExcelTests
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private static IEnumerable<Control> Descendants(Control parent)
        {
            // Walks the control tree depth-first, yielding each child before its own descendants,
            // so a combo box nested at any depth inside a form is found.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        /// <summary>
        /// 运行ExportExcel；对话框打开后由answer处理，之后的消息框被关闭
        /// </summary>
        private static void Export(Action<Form, ComboBox> answer)
        {
            // ExportExcel blocks this thread until it returns, and a Windows Forms timer ticks on
            // this same thread. The Tick handler therefore runs only while a dialog's message loop
            // is pumping, and every 200 ms it looks at all visible forms.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    // The dialog is recognised by a combo box whose text equals the default name
                    // passed to ExportExcel below, so the two strings must stay the same.
                    ComboBox name = Descendants(form).OfType<ComboBox>().FirstOrDefault(c => c.Text == "contacts.xlsx");
                    if (name != null)
                    {
                        answer(form, name);
                    }
                    else
                    {
                        form.Close();
                    }
                }
            };
            timer.Start();
            ExcelFile.ExportExcel("contacts.xlsx", WriterTests.Grid());
            timer.Stop();
        }

        [Fact]
        public void ExportExcelWritesTheChosenFileWithHiddenColumnEmpty()
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "chosen.xlsx");
            Export((dialog, name) =>
            {
                name.Text = file;
                dialog.AcceptButton.PerformClick();
            });

            List<object[]> rows = WriterTests.Sheet(file, "Sheet1");
            // The grid's hidden Id column keeps its place as an empty column, so headers and
            // values stay under the same column positions as in the grid.
            Assert.Equal(new object[] { "Name", null, "Phone" }, rows[0]);
            Assert.Equal(new object[] { "Zhang San", null, "013800138000" }, rows[1]);
            Assert.Equal(new object[] { "Li Si", null, null }, rows[2]);
        }

        [Fact]
        public void ExportExcelWritesNothingWhenCancelled()
        {
            Directory.CreateDirectory(folder);
            // Making the empty temp folder current means any file written under a relative name
            // would appear there. An empty folder afterwards therefore shows that cancelling wrote
            // nothing.
            Directory.SetCurrentDirectory(folder);
            Export((dialog, name) => dialog.CancelButton.PerformClick());

            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }
    }
}
