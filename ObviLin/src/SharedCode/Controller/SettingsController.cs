/*
 * An empty controller whose only member is a parameterless constructor.
 */
using SharedCode.Entity;
using SharedCode.WebService;

namespace SharedCode.Controller
{
    class SettingsController
    {
        public SettingsController()
        {
        }
    }
}
