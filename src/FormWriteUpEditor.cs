using System.Windows.Forms;
namespace E2Explorer
{
  // SKELETON: to be written.
  public class FormWriteUpEditor : Form
  {
    public FormWriteUpEditor(E2Client client, E2Node node) { }
  }
}
