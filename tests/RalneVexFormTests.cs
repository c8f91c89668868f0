using System.ComponentModel;
using System.Windows.Forms;
using ralneVex;
using Xunit;

public class RalneVexFormTests
{
    static string Validate(melsanixSetupForm form, TextBox tb, string text)
    {
        tb.Text = text;
        var e = new CancelEventArgs();
        Priv.Call(form, "tbDMPortValidating", tb, e);
        return e.Cancel ? Priv.Get<ErrorProvider>(form, "errorProvider").GetError(tb) : null;
    }

    [Fact]
    public void PortFieldsRefuseBadValuesAndAcceptARange()
    {
        using (var form = new melsanixSetupForm())
        {
            var first = Priv.Get<TextBox>(form, "tbFirstPort");
            var last = Priv.Get<TextBox>(form, "tbLastPort");
            last.Text = "4410";
            Assert.Equal("Port number should be smaller than 65536", Validate(form, first, "65536").Split('\n')[0].Trim());
            Assert.Equal("Port number should be integer", Validate(form, first, "44x1"));
            Assert.Equal("The last port number should not be smaller than the first", Validate(form, first, "4420"));
            Assert.Null(Validate(form, first, "4401"));
        }
    }
}
