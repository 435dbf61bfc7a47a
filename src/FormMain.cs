using System.Windows.Forms;
namespace E2Explorer
{
  // SKELETON: to be written.
  public class FormMain : Form
  {
    public FormMain() { }
  }
}
