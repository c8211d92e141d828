/*
 * Ordered list of installer steps that the installer runs from front to back.
 */
using System.Collections.Generic;

namespace ElmeDex
{
    class CommandList : List<Command>
    {
        public CommandList()
        {

        }
    }
}
