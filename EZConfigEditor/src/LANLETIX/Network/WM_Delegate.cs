/*
 * Handler type that receives a Windows CE message by reference.
 */
using Microsoft.WindowsCE.Forms;

namespace LANLETIX.Network
{
    public delegate void WM_Delegate(ref Message m);

}
