/*
 * Declares an empty UIHeader class with no fields or behaviour.
 */
using UnityEngine;

namespace alrilix.ui
{
    public class UIHeader
    {

    }
}
