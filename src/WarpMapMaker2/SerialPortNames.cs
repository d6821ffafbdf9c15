/*
 * Lists the serial ports present on the machine, sorts their names into ascending string order in
 * place and stores the array in Names, which stays null until GetPortNames runs.
 */
using System;
using System.IO.Ports;

namespace WarpMapMaker2
{
    class SerialPortNames
    {
        public String[] Names;

        public void GetPortNames()
        {
            String[] names = SerialPort.GetPortNames();

            SortNames(names);
        }

        private void SortNames(string[] names)
        {
            int i, j;
            int num;

            num = names.Length;

            // Each pass i swaps any larger earlier name into slot i, so names[0..i] is ascending
            // afterwards; the comparison is textual, so "COM10" sorts before "COM2".
            for (i = 0; i < num; i++)
            {
                for (j = 0; j < i; j++)
                {
                    if (string.Compare(names[j], names[i]) > 0)
                    {
                        String tmp = names[j];
                        names[j] = names[i];
                        names[i] = tmp;
                    }
                }
            }

            this.Names = names;
        }
    }
}
