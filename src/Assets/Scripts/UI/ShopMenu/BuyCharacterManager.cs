/*
 * SetHero swaps the character-select canvas for a 3D preview. It instantiates the hero prefab
 * under the hero container with its gameplay components disabled, adds an animation object, and
 * fills the canvas with localized name and ability text. A hero with an amount below one gets a
 * purchase button that starts an IAP purchase and shows a wait overlay. PurchaseResult hides that
 * overlay and calls LoadScene on this object's SceneLoadDelegate. CloseMenu restores the select
 * canvas and calls DestroyHero, which removes only the most recent preview stored in m_hero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GameSparks.Api;
using GameSparks.Api.Requests;

public class BuyCharacterManager : MonoBehaviour {
	
	[Header("Unowned Hero Screen")]
	public GameObject m_unownedHeroContainer;
	public SuperTextMesh m_characterName;
	public SuperTextMesh m_passiveAbility;
	public SuperTextMesh m_activeAbility;
	public Button m_purchaseButton;
	public Button m_closeButton;
	public SuperTextMesh m_priceText;
	public SuperTextMesh m_orText;
	public UnityEngine.UI.Button m_goToChestsButton;

	[Header("Owned Hero Screen")]
	public GameObject m_ownedHeroContainer;

	[Header("3D Components")]
	public GameObject m_heroContainer;
	public GameObject m_heroAnimationToApply;

	[Header("Canvas/Menu Selection")]
	public GameObject m_characterSelectCanvas;
	public GameObject m_buyCharacterCanvas;
	public GameObject m_buyCharacter3D;
	public CharacterSelectionManager m_characterSelectionManager;
	public GameObject m_sharedUI;
	public GameObject[] m_nextHeroButtons;

	[Header("Active Hero Info")]
	private GameObject m_hero;
	private HeroItem m_activeHero;

	public HeroItem activeHero { get { return m_activeHero; } }

	public void Start() {
		CheckDestroyHeroToggleButtons();
	}

	void CheckDestroyHeroToggleButtons() {
		// Toggle buttons are hidden when the selection manager reports one or fewer unowned
		// heroes.
		if( m_characterSelectionManager.unownedHeroes > 1 ) {
			return;
		}

		foreach( GameObject button in m_nextHeroButtons ) {
			button.SetActive(false);
		}
		
	}

	public void SetHero(string heroName) {
		//load from resources
		HeroItem item = Resources.Load<HeroItem>("InventoryItems/Heroes/"+heroName);
		SetHero(item);
	}

	public void SetHero(HeroItem heroItem) {
		m_activeHero = heroItem;

		m_characterSelectCanvas.SetActive( false );
		m_buyCharacter3D.SetActive( true );
		m_sharedUI.SetActive( false );

		SetCanvas( heroItem );

		GameObject heroPrefab = heroItem.m_heroPrefab.gameObject;

		m_hero = Instantiate( heroPrefab, m_heroContainer.transform );
		// The preview is display-only: balance, collision, facing, health, character, flick and
		// movement components are switched off.
		m_hero.GetComponent<HeroBalanceTarget>().enabled = false;
		m_hero.GetComponent<Collider2D>().enabled = false;
		m_hero.GetComponent<FaceMoveDirection>().enabled = false;
		m_hero.GetComponent<HealthComponent>().enabled = false;
		m_hero.GetComponent<Character>().enabled = false;
		m_hero.GetComponent<FlickController>().enabled = false;
		m_hero.GetComponent<FlickAttack>().enabled = false;
		m_hero.GetComponent<MovementComponent>().enabled = false;
		m_hero.transform.localPosition = new Vector3(0,0,0);
		// Placed at the container origin and rotated -80 degrees about Z.
		m_hero.transform.localEulerAngles = new Vector3(0,0,-80);

		// Parented to the hero, so destroying the hero also destroys this animation object.
		Instantiate(m_heroAnimationToApply, m_hero.transform);
	}

	void SetCanvas( HeroItem heroItem ) {
		m_buyCharacterCanvas.SetActive( true );
		// Localisation keys come from the upper-cased prefab name. For example, a prefab named
		// PyroMage gives PYROMAGE_PASSIVE_NAME and PYROMAGE_ACTIVE_NAME.
		string heroName = heroItem.m_heroPrefab.name.ToUpper();
		m_characterName.Text = heroItem.localisedName;
		string passName = heroName + "_PASSIVE_NAME";
		m_passiveAbility.Text = GetLocalization.GetString(passName);
		string actionName = heroName + "_ACTIVE_NAME";
		m_activeAbility.Text = GetLocalization.GetString(actionName);
		if( heroItem.currentAmount < 1 ) {
			m_ownedHeroContainer.SetActive(false);
			m_unownedHeroContainer.SetActive(true);

			foreach( GameObject button in m_nextHeroButtons ) {
				button.SetActive(true);
			}
			m_purchaseButton.gameObject.SetActive(true);
			m_orText.gameObject.SetActive(true);
			m_goToChestsButton.gameObject.SetActive(true);

			// Clearing earlier listeners keeps a previously shown hero's purchase from firing when
			// SetCanvas runs again for another hero.
			m_purchaseButton.onClick.RemoveAllListeners();
			m_purchaseButton.onClick.AddListener(
				() => {
					IAPStoreManager store = IAPStoreManager.Get();
					// The store reports back through PurchaseResult, which is where the wait
					// overlay shown next is hidden.
					store.BuyProduct(heroItem.m_purchaseName, PurchaseResult);
					
					WaitForActionOverlay wait = WaitForActionOverlay.Get();
					if( wait != null ) {
						wait.ShowWaitOverlay( );
					}
					m_characterSelectionManager.UpdateHeroInfo();
				}
			);

			string priceString = IAPStoreManager.Get().GetPriceString( heroItem.m_purchaseName );
			m_priceText.Text = priceString;

			// Runs right after all toggles were enabled, hiding them again when one or fewer
			// heroes are unowned.
			CheckDestroyHeroToggleButtons();

		} else {
			m_ownedHeroContainer.SetActive(true);
			m_unownedHeroContainer.SetActive(false);
			m_purchaseButton.gameObject.SetActive(false);
			m_orText.gameObject.SetActive(false);
			m_goToChestsButton.gameObject.SetActive(false);

			foreach( GameObject button in m_nextHeroButtons ) {
				if( button == null ) {
					continue;
				}
				button.SetActive(false);
			}
		}
	}

	public void CloseMenu() {
		m_buyCharacter3D.SetActive(false);
		m_buyCharacterCanvas.SetActive(false);
		m_characterSelectCanvas.SetActive(true);
		m_sharedUI.SetActive(true);
		DestroyHero();
	}

	public void DestroyHero() {
		Destroy(m_hero);
	}

	public void PurchaseResult( bool result ) {
		WaitForActionOverlay wait = WaitForActionOverlay.Get();
		if( wait != null ) {
			wait.HideWaitOverlay();
		}
		// Runs on both success and failure; the result flag is not read.
		base.GetComponent<SceneLoadDelegate>().LoadScene();
	}
}
