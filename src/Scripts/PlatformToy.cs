/*
 * Base behaviour for toys the player can possess, with State switching between Normal and
 * Possession. Subclasses override Move and MonsterActivity. The owner supplies the rigidbody
 * through SetRigidbody and can re-parent the toy with SetParent. Each physics step swaps in the
 * repaired sprite once the toy is fixed and spins the border while it is enabled. Ball and trap
 * collisions, and trigger contact with monsters or a stomp, return the toy to Normal.
 * SetFixedCheck runs a one-time repair sequence with animation, particles and sound.
 */
using UnityEngine;
using System.Collections;

public class PlatformToy : MonoBehaviour {

    public enum State
    {
        Normal,       //기본 상태
        Possession,   //빙의 플레이어에 소유됨
    }

    public State _state;
    /// <summary>
    /// Holds +1 or -1, and getPlayerFacing returns the negation.
    /// </summary>
    protected float _playerFacing = 1;

    protected bool _isInvincible = false;

    [HideInInspector]
    public Animator _anim;
    [HideInInspector]
    public float _walkSpeed;
    [HideInInspector]
    public GameObject Map_mother;
    protected Rigidbody2D _rigidbody2d;
    protected Transform _transform;

    public GameObject Border;
    public bool Border_Rotation;

    //소리효과 란//
    public AudioSource _audioSource;
    public AudioClip _startEffectSound;
    public AudioClip _moveEffectSound;
    public AudioClip _toolFunctionEffectSound;
    public AudioClip _cureEffectSound;

    //토이 수리 검사//
    private bool _fixedCheck = false;

    //수리한 토이 스프라이트//
    public Sprite _fixedToySprite;

    private Coroutine _borderRotation;

    //토이 프로퍼티 초기화//
    protected virtual void OnEnable()
    {
        // Map_mother is the parent at enable time. SetParent falls back to it and SetParentPos
        // moves it, and the Animator lives on the first child.
        _transform = transform;
        Map_mother = _transform.parent.gameObject;
        _anim = _transform.GetChild(0).GetComponent<Animator>();
        _walkSpeed = 10f;
    }

    protected virtual void FixedUpdate()
    {
        CheckFixedToy();
        if (Border_Rotation)
        {
            BorderRotate();
        }
    }

    //---------------------토이 상태 변환---------------------//
    //적에게 맞거나 CollisionStay

    protected void OnCollisionEnter2D(Collision2D collision)
    {
        //빈 토이에 공이 들어오거나 
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ball")))
        {
            // A ball hit reverts the toy to Normal only while its parent object is on the Monster
            // layer. The trap check below does the same for a parent on Default.
            if (_transform.parent.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
            {
                _state = State.Normal;
            }
        }
        //토이가 몬스터와 닿았을 때
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Trap")))
        {
            if (_transform.parent.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
            {
                _state = State.Normal;
            }
        }

        //---------------------공과의 충돌검사---------------------//

        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ball")) && _state == State.Normal)
        {
            // Runs after the state checks above, so a hit that has just reverted the toy also
            // nudges it.
            MoveByBall();
        }
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ball")) || collision.gameObject.layer.Equals(LayerMask.NameToLayer("Trap")))
        {
            // The ball or trap is stopped, given gravity scale 3 and moved to the Ball_Out layer,
            // so it drops and no longer matches the Ball or Trap checks here.
            collision.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            collision.gameObject.GetComponent<Rigidbody2D>().gravityScale = 3;
            collision.gameObject.layer = LayerMask.NameToLayer("Ball_Out");
        }
    }

    protected void OnTriggerStay2D(Collider2D collision)
    {
        if (_state == State.Normal)
        {
            return;
        }
        // Reads _rigidbody2d, so SetRigidbody must have run before the toy is possessed. The
        // rigidbody object's name decides which of the two rules applies.
        if (!_rigidbody2d.name.Equals("Monster"))
        {
            if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
            {
                _state = State.Normal;
            }
        }
        if (_rigidbody2d.name.Equals("Monster") && collision.gameObject.name.Equals("Stomp"))
        {
            _state = State.Normal;
            // Turns to face the stomp: a stomp to the right gives +1, and one to the left or level
            // gives -1.
            _playerFacing = collision.transform.position.x - _transform.position.x > 0 ? 1 : -1;
        }
    }

    //---------------------몬스터의 이동---------------------//

    //빙의 토이가 움직일 때 토이의 어머니를 따라가도록 설정//
    public void SetParent(GameObject parent)
    {
        // Passing null puts the toy back under Map_mother.
        _transform.parent = parent == null ? Map_mother.transform : parent.transform;
    }

    //빙의 토이가 움직일 때 빙의 토이의 강체를 셋팅//
    public void SetRigidbody(Rigidbody2D rigid)
    {
        _rigidbody2d = rigid;
    }
   
    //몬스터 움직임 추상화//
    public virtual void Move(float direction) { }

    //몬스터의 이동은 주로 Velocity를 사용//
    public void Walk(Vector2 direction)
    {
        // Velocity is direction times _walkSpeed, so a direction of (1, 0) gives 10 units per
        // second at the default speed.
        _rigidbody2d.velocity = direction * _walkSpeed;
    }
    
    public void SetParentPos()
    {
        Map_mother.transform.position = _transform.position;
    }

    //--------------------보더 회전 관련 함수--------------------//

    public void BorderRotate()
    {
        // Spins 2 degrees clockwise per physics step while Border_Rotation is set.
        Border.transform.Rotate(0, 0, -2);
    }

    public void BorderOn()
    {

        Border.GetComponent<SpriteRenderer>().enabled = true;
        Border_Rotation = true;
    }

    public void BorderOff()
    {
        Border.GetComponent<SpriteRenderer>().enabled = false;
        Border_Rotation = false;

    }

    public bool BorderCheck()
    {
        return Border.GetComponent<SpriteRenderer>().enabled;
    }
    
    //--------------------애니메이션 움직임 관련--------------------//

    public float getPlayerFacing()
    {
        return -_playerFacing;
    }

    //--------------------소리 효과 함수--------------------//
    //PlayStartEffectSound - 생성 소리재생//
    public void PlayStartEffectSound()
    {
        // Only a possessed toy plays these effects, and Play is called here only when the source
        // is idle.
        if (_state == State.Possession)
        {
            _audioSource.clip = _startEffectSound;
            if (!_audioSource.isPlaying)
            {
                _audioSource.Play();
            }
        }
    }

    //PlayMoveEffectSound - Bat , Trap 기계소리//
    public void PlayMoveEffectSound()
    {
        // Skips while any sound is playing, so the move sound does not cut off another effect.
        if (_state == State.Possession && !_audioSource.isPlaying)
        {
            _audioSource.clip = _moveEffectSound;
            _audioSource.Play();
        }
    }

    //PlayToolFunctionEffectSound - 분사소리//
    public void PlayToolFunctionEffectSound()
    {
        if (_state == State.Possession)
        {
            // Stops whatever is playing first, so the spray sound starts whenever the toy is
            // possessed.
            StopPlayEffectSound();
            _audioSource.clip = _toolFunctionEffectSound;
            if (!_audioSource.isPlaying)
            {
                _audioSource.Play();
            }
        }
    }

    //PlayCureEffectSound - 수리완료 소리//
    public void PlayCureEffectSound()
    {
        // Uses a separate source on the Cure Effect child, so it can play alongside the main
        // _audioSource.
        AudioSource SoundChild = _transform.FindChild("Cure Effect").GetComponent<AudioSource>();
        SoundChild.clip = _cureEffectSound;
        SoundChild.Play();
    }

    //StopPlayEffectSound//
    public void StopPlayEffectSound()
    {
        if (_audioSource.isPlaying)
        {
            _audioSource.clip = null;
            _audioSource.Stop();
        }
    }

    //--------------------몬스터 행동 관련 함수--------------------//
    //몬스터마다 설정하는 행동//
    public virtual IEnumerator MonsterActivity()
    {
        yield break;
    }
    
    public void MoveByBall()
    {
        // Tweens the grandparent 0.2 units right over 0.05 seconds and back once. It is skipped
        // while that object is already tweening, so repeated hits don't stack.
        if (!LeanTween.isTweening(_transform.parent.parent.gameObject))
        {
            float EndX = _transform.parent.parent.position.x + 0.2f;

            LeanTween.moveX(_transform.parent.parent.gameObject, EndX, 0.05f).setLoopPingPong(1);
        }
    }

    public void SetInvincibleTime(float time)
    {
        StartCoroutine(Invincible(time));
    }
    
    //무적상태//
    IEnumerator Invincible(float time)
    {
        _isInvincible = true;
        yield return new WaitForSeconds(time);
        _isInvincible = false;

        // After the wait, collisions between Default and the Monster, MonsterIgnoreTool and Trap
        // layers are switched back on.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("Monster"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("MonsterIgnoreTool"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("Trap"), false);
    }

    //--------------------무적상태 확인--------------------//
    public bool GetIsIvincible()
    {
        return _isInvincible;
    }

    //--------------------토이 수리 함수--------------------//
    public void SetFixedCheck(bool check)
    {
        // _fixedCheck guards this, but passing false leaves the guard open, so a later call
        // repeats the whole sequence.
        if (!_fixedCheck)
        {
            if (this.GetComponent<Dron>() != null)
            {
                // GetInt yields 0 for a missing key, so the first repaired drone stores 1.
                PlayerPrefs.SetInt("FixDronCount", PlayerPrefs.GetInt("FixDronCount") + 1);
            }
            _fixedCheck = check;
            _anim.SetBool("Fixed", true);
            StartCoroutine(ShowCureEffect());
        }
    }

    protected IEnumerator ShowCureEffect()
    {
        // Waits 0.9 seconds, then plays the cure sound and each particle system under the Cure
        // Effect child.
        yield return new WaitForSeconds(0.9f);
        PlayCureEffectSound();
        for (int i = 0; i < _transform.FindChild("Cure Effect").childCount; i++)
        {
            _transform.FindChild("Cure Effect").GetChild(i).gameObject.GetComponent<ParticleSystem>().Play();
        }
        yield return new WaitForSeconds(2f);
        
    }

    //--------------------수리 토이 확인--------------------//
    protected void CheckFixedToy()
    {
        // Shows the repaired sprite only in Normal state, checked every physics step.
        if (_fixedCheck && _state == State.Normal)
        {
            _transform.GetChild(0).GetComponent<SpriteRenderer>().sprite =  _fixedToySprite;
        }
    }
}
