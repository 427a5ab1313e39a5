// Stand-in for the cakeslice outline effect (namespace cakeslice; see README). The files only import the
// namespace; the component draws nothing.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
    }
}
