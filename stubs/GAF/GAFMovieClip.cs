// Stand-in for the GAF plug-in (Flash animations played in Unity): the movie clip component, with no playback.
using UnityEngine;

namespace GAF.Core
{
	public class GAFMovieClip : MonoBehaviour
	{
	}
}
