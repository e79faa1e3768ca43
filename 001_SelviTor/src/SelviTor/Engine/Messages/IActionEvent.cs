/*
 * Exposes a settable sequence of action Types carried by an event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelviTor.Engine.Messages
{
    public interface IActionEvent
    {
        IEnumerable<Type> Actions { get; set; }
    }
}
