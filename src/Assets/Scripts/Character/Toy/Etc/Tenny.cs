/*
 * Controls a toy that walks, jumps and fires pooled balls from a cannon, and tracks the cannon's
 * elevation in whole degrees in Total_Angle. Move is the single entry point for both player input
 * and the timed MonsterActivity loop: it walks first, then aims, jumps and fires through ShotAngle
 * and ShotTennis. Awake, ShotAngle and RotateCannon all turn Cannon about Cannon_Pivot one degree
 * at a time, so Total_Angle has to stay in step with the cannon's actual tilt. ToynizeSetting
 * starts Delay_Tenny, which blocks walking in Move for a short while.
 */
using UnityEngine;
using System.Collections;
public class Tenny : Toy {
	public Transform BallPool;
	public Transform Front;							// In prefab should be placed at the location where the bullet should be fired
	public Transform Back;							// In prefab should be placed at the location where the bullet should be fired
	public Transform Cannon_Pivot;					// Pivot_calculation. user doesn't need this
	public Transform Cannon_Target;					// Pivot_calculation. user doesn't need this
	public Transform Cannon;						// Cannon
	/// <summary>
	/// Cannon elevation in degrees, where each unit is one 1-degree turn about Cannon_Pivot;
	/// ShotAngle only lets it move toward or within the 0 to 45 range.
	/// </summary>
	public float Total_Angle;
	/// <summary>
	/// Seconds of grounded time between automatic shots in MonsterActivity.
	/// </summary>
	float waitingTime = 3.5f;
	/// <summary>
	/// Set by Delay_Tenny; while true, Move skips walking but still aims, jumps and fires.
	/// </summary>
	bool delay = false;

	void Awake(){
		// Applies the inspector-set elevation by turning Cannon and Cannon_Target one degree per
		// loop pass; a fractional value such as 10.5 runs 11 passes.
		if (Total_Angle > 0) {
			for(int i=0; i<Total_Angle; i++){
				Cannon.RotateAround(Cannon_Pivot.position, new Vector3 (0, 0, -1), 1f);
				Cannon_Target.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, -1), 1f);
			}
		}
	}

	public override void Move(float direction, float verticalDirection, bool jump, bool fire){
		if( _isDamaged ){
			return;
		}

		Vector2 directionVector;
		// On the ground, getDirectionVector bends the move vector using the surface found between
		// the collider center and _groundCheck; in the air, or when nothing is hit, the vector
		// stays flat.
		if( _isGrounded ){
			Vector2 startPos = _boxCollider.bounds.center;
			RaycastHit2D groundHit = Physics2D.Linecast(startPos, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
			if( groundHit.collider != null ){
				directionVector = getDirectionVector(new Vector2(direction, 0), groundHit);
			}else{
				directionVector = new Vector2(direction, 0);
			}
		}else{
			directionVector = new Vector2(direction, 0);
		}

		if(!delay){
			if( _isGrounded ){
				Walk(directionVector);
			}else{
				// Airborne movement needs air control, and happens only if a 2.6-unit upward ray
				// finds nothing solid (trigger hits are ignored). The ray starts 0.25 up and 0.6
				// units ahead in the move direction, or straight above center when direction is
				// zero.
				if( _isAirControl ){
					Vector2 forwardChecker;
					if( direction > 0 ){
						forwardChecker = new Vector2(transform.position.x + 0.6f, transform.position.y + 0.25f);
					}else if( direction < 0){
						forwardChecker = new Vector2(transform.position.x - 0.6f, transform.position.y + 0.25f);
					}else{
						forwardChecker = new Vector2(transform.position.x, transform.position.y + 0.25f);
					}

					RaycastHit2D forwardHit = Physics2D.Raycast(forwardChecker, Vector2.up, 2.6f , 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("PlatformToy") | 1 << LayerMask.NameToLayer("SpiderWeb"));
					if( forwardHit.collider == null || forwardHit.collider.isTrigger == true ){
						Walk(directionVector);
					}
				}
			}
		}

		// Aiming needs vertical input with no horizontal input and no air control.
		if( verticalDirection != 0 && direction == 0 && _isAirControl == false ){
			ShotAngle (verticalDirection);
		}
		if( jump ){
			Jump();
		}
		if( fire ){
			ShotTennis();
		}
	}
	
	protected override void Flip(){
		base.Flip ();

		// After the base flip, the cannon is re-mirrored with the axis sign chosen by the new
		// facing.
		float rotateAngle = _facingLeft ? -1 : 1;
		RotateCannon (rotateAngle);
	}

	public override void ToynizeSetting(string layer){
		base.ToynizeSetting (layer);
		StartCoroutine (Delay_Tenny ());
	}
	
	/// <summary>
	/// Turns the cannon Total_Angle degrees about the pivot, spins it 180 degrees about its own Y
	/// axis, then turns it Total_Angle degrees again; Cannon_Target receives only the final
	/// rotation, not a new position.
	/// </summary>
	protected void RotateCannon(float angle){
		for(int i=0; i<Total_Angle; i++){
			Cannon.RotateAround(Cannon_Pivot.position, new Vector3 (0, 0, angle), 1f);
		}
		Cannon.Rotate (0, 180, 0);
		for(int i=0; i<Total_Angle; i++){
			Cannon.RotateAround(Cannon_Pivot.position, new Vector3 (0, 0, angle), 1f);
		}

		Cannon_Target.rotation = Cannon.rotation;
	}


	void ShotTennis(){
		// Launches only the first inactive ball, because the break stops the search. If every ball
		// is active, no ball is fired but the sound and both Shoot triggers still play.
		for (int i = 0; i < BallPool.childCount; i++) {
			if (BallPool.GetChild(i).gameObject.activeInHierarchy == false) {			// If the object is Inactive
				BallPool.GetChild(i).GetComponent<Ball>().Tenny_Origin = this.gameObject;
				BallPool.GetChild(i).gameObject.SetActive (true);										// Activate the ball
				BallPool.GetChild(i).transform.position = Back.position;												// Set the location of the ball on the position
				// The force is the Back-to-Front vector scaled by 700, so it grows with the
				// distance between the two markers.
				BallPool.GetChild(i).GetComponent<Rigidbody2D>().AddForceAtPosition((Front.position - Back.position)*700, Back.position);	//Shot
				break;
			}
		}
		PlayToolFunctionEffectSound();
		_anim.SetTrigger ("Shoot");

		Cannon.GetComponent<Animator> ().SetTrigger ("Shoot");
	}

	/// <summary>
	/// Changes elevation by one degree per call. Between 0 and 45 exclusive it moves either way; at
	/// 0 or below only up is allowed, and at 45 or above only down. Example: at Total_Angle 44, up
	/// input turns one degree to 45, and further up input then does nothing. Facing left negates
	/// the axis so the tilt mirrors.
	/// </summary>
	void ShotAngle(float Angle_direction){
		// Zero or any positive value becomes 1; any negative value becomes -1.
		Angle_direction = Angle_direction < 0 ? -1 : 1;

		if (_facingLeft) {			// 캐릭터가 왼쪽을 보고있을때
			if (Total_Angle > 0 && Total_Angle < 45) {
				Cannon.RotateAround(Cannon_Pivot.position, new Vector3 (0, 0, -Angle_direction), 1f);				//Rotate mouth
				Cannon_Target.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, -Angle_direction), 1f);
				if(Angle_direction > 0){
					Total_Angle ++;
				}else{
					Total_Angle --;
				}
			} else if (Total_Angle <= 0 && Angle_direction > 0) {	
				Cannon.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, -Angle_direction), 1f);				//Rotate mouth
				Cannon_Target.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, -Angle_direction), 1f);
				Total_Angle ++;
			} else if (Total_Angle >= 45 && Angle_direction < 0) {
				Cannon.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, -Angle_direction), 1f);				//Rotate mouth
				Cannon_Target.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, -Angle_direction), 1f);
				Total_Angle --;
			}
		} else {			//캐릭터가 오른쪽을 보고있을때
			if (Total_Angle > 0 && Total_Angle < 45) {
				Cannon.RotateAround(Cannon_Pivot.position, new Vector3 (0, 0, Angle_direction), 1f);			//Rotate mouth
				Cannon_Target.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, Angle_direction), 1f);
				if(Angle_direction > 0){
					Total_Angle ++;
				}else{
					Total_Angle --;
				}
			} else if (Total_Angle <= 0 && Angle_direction > 0) {	
				Cannon.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, Angle_direction), 1f);			//Rotate mouth
				Cannon_Target.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, Angle_direction), 1f);
				Total_Angle ++;
			} else if (Total_Angle >= 45 && Angle_direction < 0) {
				Cannon.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, Angle_direction), 1f);			//Rotate mouth
				Cannon_Target.RotateAround (Cannon_Pivot.position, new Vector3 (0, 0, Angle_direction), 1f);
				Total_Angle --;
			}
		}
	}

	/// <summary>
	/// Enables the first child's Animator, hides its SpriteRenderer and makes both colliders
	/// non-triggers.
	/// </summary>
	public override void ComponentControl(){
		transform.GetChild (0).GetComponent<Animator> ().enabled = true;
		transform.GetChild (0).GetComponent<SpriteRenderer> ().enabled = false;
		_boxCollider.isTrigger = false;
		_circleCollider.isTrigger = false;
	}

	public override void OrderLayerUpdate(){
		// The first child's first child draws one order above the first child, and the cannon
		// shares the first child's order.
		transform.GetChild (0).GetChild (0).GetComponent<SpriteRenderer> ().sortingOrder = transform.GetChild (0).GetComponent<SpriteRenderer> ().sortingOrder + 1;
		Cannon.GetComponent<SpriteRenderer> ().sortingOrder = transform.GetChild (0).GetComponent<SpriteRenderer> ().sortingOrder;
	}

	public override IEnumerator MonsterActivity(){
		// The timer advances only while grounded, so airborne time does not count toward the next
		// shot.
		if( _isGrounded ){
			timer += Time.deltaTime;
		}
		
		// Example: after more than 3.5 grounded seconds, the timer resets to 0 and Move fires with
		// no movement input; otherwise Move runs with all inputs off.
		if( timer > waitingTime ){
			timer = 0;
			Move (0, 0, false, true);
		}else{
			Move (0,0,false, false);
		}
		temp2_facingLeft = _facingLeft;
		// The body runs once per iteration and finishes at once.
		yield break; 
	}
	
	public IEnumerator Delay_Tenny(){
		// Holds delay true for 0.1 seconds, then clears it.
		delay = true;
		yield return new WaitForSeconds(0.1f);
		delay = false;
	}
}
