namespace Callevio.Cache.HelperTool.SubForm
{
    /// <summary>
    /// The information dialog, titled as an error.
    /// </summary>
    public class ErrorForm : InformationForm
    {
        public ErrorForm(string text)
            : base(text)
        {
            this.Text = "Error";
        }
    }
}
