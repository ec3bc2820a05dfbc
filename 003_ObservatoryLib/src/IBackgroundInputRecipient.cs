/*
 * Lets an object supply its own list of background user actions.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public interface IBackgroundInputRecipient
    {
        List<UserActionBase> BackgroundInteractions();
    }
}
