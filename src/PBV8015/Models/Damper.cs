/*
 * Bindable damper model whose name, state and number raise change notifications. UpdateData
 * replaces the name from a message in which byte 2 gives the length and the UTF-8 name bytes start
 * at byte 3.
 */
using Prism.Mvvm;
using System.Text;

namespace PBV8015.Models
{
    public class Damper : BindableBase
    {
        public Damper(string n, int s, int no)
        {
            Name = n;
            State = s;
            Number = no;
        }

        public string Name
        {
            get => name;
            set { SetProperty(ref name, value); }
        }

        public int State
        {
            get => state;
            set { SetProperty(ref state, value); }
        }

        public int Number
        {
            get => number;
            set { SetProperty(ref number, value); }
        }

        private string name;
        private int state;
        private int number;

        public void UpdateData(byte[] data)
        {
            // A length that runs past the end of the array makes GetString throw, and there is no
            // catch here.
            int length = data[2];

            Name = Encoding.UTF8.GetString(data, 3, length);
        }
    }
}
