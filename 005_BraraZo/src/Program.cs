using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;
using Chilkat;
using Clipboard = System.Windows.Forms.Clipboard;

namespace BraraZo
{
    /// <summary>
    /// Holds an ixbeLioFile list, the same type as MessageHandler.blf.
    /// </summary>
    public class fourreTout
    {
        public List<ixbeLioFile> blf;
    }

	public class Token
	{
		public DateTime dt;
		public int id;
		public int nbreR;
	}
}
