using System;
using System.Windows.Forms;

namespace Selvofen.Paint.Core
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
