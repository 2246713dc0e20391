#region Usings

using System.Windows.Forms;

#endregion
