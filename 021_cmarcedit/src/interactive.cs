/*
 * Runs a console read loop next to a meedit60 editor until input ends or "exit" is typed.
 */
using meedit60;
using System;


namespace cmarcedit
{
    class interactive
    {
        internal void Watch()
        {
            meedit60.meedit60 editor = new meedit60.meedit60("");

            bool stop_flag = false;
            do
            {
                string instr = Console.ReadLine();
                // A null line means stdin has closed, so end of input stops the loop just as
                // "exit" does, in any case.
                if (instr == null || instr.ToLower() == "exit")
                {
                    stop_flag = true;
                }
                else if (instr.StartsWith("add") || instr.StartsWith("delete"))
                {
                    
                }
                else if (instr.StartsWith(""))
                {
                }                
            } while (stop_flag == false);

        }

    }
}
