/*
 * A Phillip variant that opens its talk with a camera tour. StartTalking sets _goToPlace and locks
 * MainCamera. Update then moves the camera through each of _points and back to the player, and
 * finally hands the camera back with SetPlaying(false).
 */
using UnityEngine;
using System.Collections;

public class PhillipCameraMove : Phillip 
{
	public Transform[] _points;
	private int _cameraIndex;
	private bool _goToPlace;
	private bool _goToPlayer;

	private void Update()
	{
		if(_goToPlace)
		{
			// The camera target sits 2.5 units above the point, at z -12, and moves at 10 units
			// per second.
			Vector3 pos = new Vector3(
				_points[_cameraIndex].position.x,
				_points[_cameraIndex].position.y + 2.5f,
				-12);
			// MoveTowards lands exactly on the target once inside one step, so a distance of 0 is
			// reached. The Vector2 comparison ignores z.
			if(Vector2.Distance(Camera.main.transform.position, pos) > 0)
			{
				Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position,
               		                                                 pos, 
	                        		                                 10 * Time.deltaTime);
			}
			else
			{
				// Reaching a point moves on to the next in the same frame. After the last point,
				// the return to the player begins.
				_cameraIndex++;
				if(_cameraIndex == _points.Length)
				{
					_goToPlace = false;
					_goToPlayer = true;
				}
				else
				{
					pos = new Vector3(_points[_cameraIndex].position.x,
					                                        _points[_cameraIndex].position.y + 2.5f, -12);
					Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position,
						                                                 pos,
						                                                 10 * Time.deltaTime);
				}
			}
		}
		else if(_goToPlayer)
		{
			// The return ends within 0.1 units; it then snaps onto the player and releases the
			// camera.
			if(Vector2.Distance(Camera.main.transform.position, new Vector2(_player.transform.position.x,_player.transform.position.y + 2.5f)) >= 0.1f)
			{
				Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, new Vector3(_player.transform.position.x, _player.transform.position.y + 2.5f, -12), Time.deltaTime * 10f);
			}
			else
			{
				Camera.main.transform.position = new Vector3(_player.transform.position.x, _player.transform.position.y + 2.5f, -12);
				_goToPlayer = false;
				Camera.main.GetComponent<MainCamera>().SetPlaying(false);
			}
		}
	}

	public override IEnumerator StartTalking()
	{
		_goToPlace = true;
		Camera.main.GetComponent<MainCamera>().SetPlaying(true);
		// The dialogue begins a fixed 9 seconds after the tour starts, whether or not the camera
		// has finished. The base coroutine runs nested through yield return.
		yield return new WaitForSeconds(9);
		yield return base.StartTalking();
	}
}
