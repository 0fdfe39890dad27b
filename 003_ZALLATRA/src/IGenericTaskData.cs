/*
 * Minimal task data contract that exposes only a type string.
 */
using System;

namespace ZALLATRA
{
    public interface IGenericTaskData
    {
        String type  {get;}
    }
}
