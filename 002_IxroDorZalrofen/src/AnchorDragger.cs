using System.Collections.Generic;
using UIFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IxroDor.Zalrofen
{
	/// <summary>
	/// Lets the user drag anchors. Also reports back which anchor is being dragged and places it in reference to the target when dragged close enough.
	/// </summary>
	public class AnchorDragger : MonoBehaviour
	{
		/// <summary>
		/// Should be set for the duration of an anchor dragging lifespan in a frame. This is so other code can ignore their own mouse events on the un-anctivity can check this bool value.
		/// </summary>
		public static bool HadAnchorDragLastFrame = false;

		/// <summary>
		/// The anchors in the order of coronal femur, transverse femur, saggital femur, coronal tibia, transverse tibia, saggital tibia
		/// </summary>
		public GameObject[] AnchorsPerBonePerView;

		/// <summary>
		/// The target anchor for dragging.
		/// </summary>
		public GameObject AnchorTarget;
		public CanvasScaler ScalerRef;
		public Camera AnchorRendererCamera;
		public BaseStepManager StepManagerRef;
		Vector2 anchorPositionAtDrag;
		Vector2 mousePositionAtDrag;
		public bool CanDragAnchor = false;
		public Collider AnchorPlaneRaycast;
		public WorldViewScroller ViewScrollRef;
		public float VerticalOffsetOnDrag;
		Vector2 ScalerSize
		{
			get
			{
				return ScalerRef.GetComponent<RectTransform>().rect.size;
			}
		}

		/// <summary>
		/// Utility method that retrieves the 3d shadow in space of the anchor the user is currently dragging.
		/// </summary>
		/// <returns>The 3 dAnchor that corresponds drag anchor.</returns>
		GameObject Get3DAnchorThatCorrespondsToDragAnchor()
		{
			ViewModeId view = ViewModeId.Coronal;
			AnchorId id = AnchorId.Femur;
			this.GetDragAnchorViewAndBone(ref view, ref id);

			GameObject[] anchorsForFemur = StepManagerRef.GetAnchorsForFemur();
			GameObject[] anchorsForTibia = StepManagerRef.GetAnchorsForTibia();


			switch (view)
			{
				case ViewModeId.Coronal:
					if (id == AnchorId.Femur)
					{
						return anchorsForFemur[0];
					}
					return anchorsForTibia[0];
				case ViewModeId.Transverse:
					if (id == AnchorId.Femur)
					{
						return anchorsForFemur[1];
					}
					return anchorsForTibia[1];
				case ViewModeId.Saggital:
					// In InterOp and IntraOpTestMode the saggital view reuses the transverse
					// (index 1) 3D anchor. TemporarySaveAllAnchorPositionsAndCopyFromBone applies
					// the same rule, so keep the two in step.
					if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp || StepManagerRef.AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
					{
						if (id == AnchorId.Femur)
						{
							return anchorsForFemur[1];
						}
						return anchorsForTibia[1];
					}
					if (id == AnchorId.Femur)
					{
						return anchorsForFemur[2];
					}
					return anchorsForTibia[2];
				default:
					return null;
			}
		}

		/// <summary>
		/// Extracts the view and bone the user is currently dragging from.
		/// </summary>
		/// <param name="view">View.</param>
		/// <param name="id">Identifier.</param>
		void GetDragAnchorViewAndBone(ref ViewModeId view, ref AnchorId id)
		{
			// If AnchorDragged matches none of the six anchors, view and id keep whatever the
			// caller passed in. Callers seed them with Coronal and Femur for that reason.
			if( AnchorsPerBonePerView[0] == AnchorDragged )
			{
				view = ViewModeId.Coronal;
				id = AnchorId.Femur;
				return;
			}

			if (AnchorsPerBonePerView[1] == AnchorDragged)
			{
				view = ViewModeId.Transverse;
				id = AnchorId.Femur;
				return;
			}

			if (AnchorsPerBonePerView[2] == AnchorDragged)
			{
				view = ViewModeId.Saggital;
				id = AnchorId.Femur;
				return;
			}

			if (AnchorsPerBonePerView[3] == AnchorDragged)
			{
				view = ViewModeId.Coronal;
				id = AnchorId.Tibia;
				return;
			}

			if (AnchorsPerBonePerView[4] == AnchorDragged)
			{
				view = ViewModeId.Transverse;
				id = AnchorId.Tibia;
				return;
			}

			if (AnchorsPerBonePerView[5] == AnchorDragged)
			{
				view = ViewModeId.Saggital;
				id = AnchorId.Tibia;
				return;
			}			
		}

		/// <summary>
		/// Helper method that retrieves the anchor object in the scene.
		/// </summary>
		/// <returns>The anchor.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="view">View.</param>
		GameObject GetAnchor(AnchorId id, ViewModeId view)
		{
			if (id == AnchorId.Target)
			{
				return AnchorTarget;
			}
			else
			{
				// This index relies on the same layout as GetDragAnchorViewAndBone: three views
				// per bone, femur first. It holds only while ViewModeId numbers Coronal,
				// Transverse and Saggital as 0, 1 and 2. For example, tibia (1) in Transverse (1)
				// gives 1 + 3 * 1 = 4.
				int index = ((int)view) + 3 * ((int)id);
				return AnchorsPerBonePerView[index];
			}
		}

		/// <summary>
		/// Helps steps and step managers to call hide anchor functions without worring about the view or id of the anchor.
		/// </summary>
		public void HideAllAnchorsAndTargets()
		{
			for (int i = 0; i < AnchorsPerBonePerView.Length; i++)
			{
				AnchorsPerBonePerView[i].SetActive(false);
				// Resets the scale here as well, because OnEndDrag restores it only when
				// CanDragAnchor is still true.
				AnchorsPerBonePerView[i].transform.localScale = new Vector3(1,1,1);
			}
			var targetChild = AnchorTarget.transform.GetChild(0);
			targetChild.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Off");
		}

		/// <summary>
		/// Helps steps and step managers to call show anchor functions without worring about the view or id of the anchor.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="view">View.</param>
		/// <param name="immediately">If set to <c>true</c> immediately.</param>
		public void ShowAnchor(AnchorId id, ViewModeId view, bool immediately = false)
		{	        
            showAnchor(id, view, immediately);
		}

		/// <summary>
		/// Hides an anchor in a visual way.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="view">View.</param>
		/// <param name="immediately">If set to <c>true</c> immediately.</param>
		public void HideAnchor(AnchorId id, ViewModeId view, bool immediately = false)
		{
			showAnchor(id, view, immediately, false);
		}

		private void showAnchor(AnchorId id, ViewModeId view, bool immediately = false, bool show=true)
		{
			GameObject anchor = GetAnchor(id, view);

			if(id == AnchorId.Target)
			{
                // Only the target has a visual state. immediately jumps straight to the state, and
                // otherwise UITransitionManager animates it. Other anchors ignore immediately and
                // are simply activated or deactivated.
                if (immediately)
                {
                    if (show)
                    {
                        AnchorTarget.transform.GetChild(0).GetComponent<UIStateManager>().SetActiveStateIfNotActive("On");
					}
                    else
                    {
                        AnchorTarget.transform.GetChild(0).GetComponent<UIStateManager>().SetActiveStateIfNotActive("Off");
					}


				}
				else
				{
					AnchorTarget.transform.GetChild(0).GetComponent<UITransitionManager>().TransitionTo(show ? "On" : "Off");
				}	
			}
			else
			{
				anchor.SetActive(show);
			}
		}

		void LateUpdate()
		{
			// OnEndDrag sets this flag during event handling. It is cleared here, so it never
			// carries into the next frame. Code running after the end-drag event in the same
			// frame's Update sees true.
			HadAnchorDragLastFrame = false;
		}

		/// <summary>
		/// Called from the UI controls. Used to stop dragging if by mistake the user might be trying to drag more than one anchor.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnBeginDrag(BaseEventData eventData)
		{
			// Expects PointerEventData. AnchorDragged is recorded even when dragging is disabled,
			// so it always names the last object the user tried to drag.
			PointerEventData data = eventData as PointerEventData;
			AnchorDragged = data.pointerDrag;
			if (CanDragAnchor)
			{				
				Vector3 anchorPosition = Input.mousePosition;
				Ray ray = AnchorRendererCamera.ScreenPointToRay(anchorPosition);
                // Enlarges the anchor while it is held. OnEndDrag or HideAllAnchorsAndTargets set
                // it back to 1.
                AnchorDragged.transform.localScale = new Vector3(2f,2f,2f);
			}
		}

		Vector2 GetUIMousePosition()
		{
			// Both axes scale by referenceResolution.y / Screen.height, and y is flipped to count
			// from the top. For example, height 1080, reference y 2160 and mouse (100, 80) give
			// (200, 2000).
			return new Vector2(Input.mousePosition.x * ScalerRef.referenceResolution.y / Screen.height
			                   , (Screen.height - Input.mousePosition.y) * ScalerRef.referenceResolution.y / Screen.height);
		}

		/// <summary>
		/// Sets all femur anchors to a certain 3d position directly without animating the prosthesis movement.
		/// </summary>
		/// <param name="localPosition">Local position.</param>
		public void SetAllFemurToCustomLocalPositionBeforeCustomAnchorCreation(Vector3 localPosition)
		{
			GameObject[] movers = StepManagerRef.GetImplantMovers();
			for (int i = 0; i < movers.Length; i++)
			{
				List<Transform> allChildren = new List<Transform>();
				for (int j = 0; j < movers[i].transform.childCount; j++)
				{
					allChildren.Add(movers[i].transform.GetChild(j));
				}

				for (int j = 0; j < allChildren.Count; j++)
				{
					// Same detach, move, reattach pattern as MoveChildrenOut and MoveChildrenIn.
					// Only the mover shifts, and its children keep their world pose.
					allChildren[j].SetParent(movers[i].transform.parent);
				}

				movers[i].transform.localPosition = localPosition;

				for (int j = 0; j < allChildren.Count; j++)
				{
					allChildren[j].SetParent(movers[i].transform);
				}


			}
		}

		/// <summary>
		/// Sets the femur anchors based on position of anchor in coronal view.
		/// </summary>
		/// <param name="position">Position.</param>
		public void SetAllFemurBasedOnCoronalPosition(Vector3 position)
		{			
			GameObject[] anchors = StepManagerRef.GetAnchorsForFemur();
			List<Transform> allChildren = new List<Transform>();

			for (int i = 0; i < anchors.Length; i++)
			{
				SetAnchorLocalPosition(position, anchors[i]);
			}
		}

		public void SetAllTibiaToBeSameAsFemurBasedOnCoronalAncorPosition()
		{
			GameObject[] femurAnchors = StepManagerRef.GetAnchorsForFemur();
			GameObject[] tibiaAnchors = StepManagerRef.GetAnchorsForTibia();

			for (int i = 0; i < femurAnchors.Length; i++)
			{
				Vector3 position = femurAnchors[i].transform.position;
				List<Transform> allChildren = new List<Transform>();

				// Copies world position, not local, so the tibia anchor lands exactly on the femur
				// anchor even under a different parent.
				MoveChildrenOut(tibiaAnchors[i].transform, allChildren);

				tibiaAnchors[i].transform.position = position;

				MoveChildrenIn(tibiaAnchors[i].transform, allChildren);
			}
		}

		/// <summary>
		/// Saves anchor position temporarily when the anchors are being hijacked to be used as saving state of the prosthesis in a 3rd person mode.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public void TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId id)
		{
			GameObject[] anchorsForFemur = StepManagerRef.GetAnchorsForFemur();
			GameObject[] anchorsForTibia = StepManagerRef.GetAnchorsForTibia();
			Vector3? femurPosition = null, tibiaPosition = null;

			// Clearing first stops repeated saves from piling up entries. The snapshot is taken
			// after the source position is read but before any anchor is overwritten, so it holds
			// the pre-copy positions.
			TempFemurAnchors.Clear();
			TempTibiaAnchors.Clear();
			// Only the bone named by id is overwritten. The default case changes nothing but still
			// takes a snapshot.
			switch (id)
			{
				case ImplantViewEditorModeId.FemurTopBoneCoronal:					
					femurPosition = anchorsForFemur[0].transform.localPosition;					
					break;
				case ImplantViewEditorModeId.TibiaBottomBoneCoronal:
					tibiaPosition = anchorsForTibia[0].transform.localPosition;
					break;

				case ImplantViewEditorModeId.FemurTopBoneTransverse:                    
                    femurPosition = anchorsForFemur[1].transform.localPosition;
                    break;
				case ImplantViewEditorModeId.TibiaBottomBoneTransverse:
                    tibiaPosition = anchorsForTibia[1].transform.localPosition;
                    break;

				case ImplantViewEditorModeId.FemurTopBoneSaggital:
                    if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp || StepManagerRef.AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
                    {
                        femurPosition = anchorsForFemur[1].transform.localPosition;
					}
                    else
                    {
                        femurPosition = anchorsForFemur[2].transform.localPosition;
					}					
                    break;
				case ImplantViewEditorModeId.TibiaBottomBoneSaggital:
                    if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp || StepManagerRef.AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
                    {
                        tibiaPosition = anchorsForTibia[1].transform.localPosition;
                    }
                    else
                    {
                        tibiaPosition = anchorsForTibia[2].transform.localPosition;
                    }                    
                    break;
				default:
					break;
			}

			for (int i = 0; i < anchorsForFemur.Length; i++)
			{
				TempFemurAnchors.Add(anchorsForFemur[i].transform.localPosition);
			}

			for (int i = 0; i < anchorsForTibia.Length; i++)
			{
				TempTibiaAnchors.Add(anchorsForTibia[i].transform.localPosition);
			}

			if(femurPosition.HasValue)
			{
				for (int i = 0; i < anchorsForFemur.Length; i++)
				{
					SetAnchorLocalPosition(femurPosition.Value, anchorsForFemur[i]);
				}
			}

			if(tibiaPosition.HasValue)
			{
				for (int i = 0; i < anchorsForTibia.Length; i++)
				{
					SetAnchorLocalPosition(tibiaPosition.Value, anchorsForTibia[i]);
				}
			}
			
		}

		public void RestoreAnchorPositions()
		{
			GameObject[] anchorsForFemur = StepManagerRef.GetAnchorsForFemur();
			GameObject[] anchorsForTibia = StepManagerRef.GetAnchorsForTibia();

			// Expects a previous TemporarySaveAllAnchorPositionsAndCopyFromBone call with the same
			// anchor counts. With empty lists, indexing throws.
			for (int i = 0; i < anchorsForFemur.Length; i++)
			{
				SetAnchorLocalPosition(TempFemurAnchors[i], anchorsForFemur[i]);
			}

			for (int i = 0; i < anchorsForTibia.Length; i++)
			{
				SetAnchorLocalPosition(TempTibiaAnchors[i], anchorsForTibia[i]);
			}
		}

		List<Vector3> TempFemurAnchors = new List<Vector3>();
		List<Vector3> TempTibiaAnchors = new List<Vector3>();

		/// <summary>
		/// Works on the 3d shadow version of the anchor based on live dragging.
		/// </summary>
		/// <param name="newPoint">New point.</param>
		void UpdateRealTime3dAnchorPositionFromDrag(Vector3 newPoint)
		{
			GameObject anchor3D = Get3DAnchorThatCorrespondsToDragAnchor();
			List<Transform> allChildren = new List<Transform>();

			MoveChildrenOut(anchor3D.transform, allChildren);

			// Keeps the anchor's own depth, so dragging moves it only in world x and y. newPoint
			// is a struct copy, so the visual anchor below also gets this depth.
			newPoint.z = anchor3D.transform.position.z;
			anchor3D.transform.position = newPoint;

			MoveChildrenIn(anchor3D.transform, allChildren);


			//Work on the visual anchor
			ViewModeId view = ViewModeId.Coronal;
			AnchorId id = AnchorId.Femur;

			this.GetDragAnchorViewAndBone(ref view, ref id);
			SetVisualAnchorFrom3D(newPoint, view, id);
		}

		private void SetAnchorLocalPosition(Vector3 localPositionCopy, GameObject viewModel)
		{
			List<Transform> allChildren = new List<Transform>();
			AnchorDragger.MoveChildrenOut(viewModel.transform, allChildren);

			viewModel.transform.localPosition = localPositionCopy;
			AnchorDragger.MoveChildrenIn(viewModel.transform, allChildren);
		}

		/// <summary>
		/// Called from the UI controls OnDrag event, bubbled up to avoid having the same event in several places in the view. E.g. May have the same event in canvas
		/// iamge but each can have their own targetted component.
		/// </summary>
		/// <param name="eventData"></param>
		public void OnDrag(BaseEventData eventData)
		{
			if (CanDragAnchor)
			{
				Vector3 anchorPosition = Input.mousePosition;
				Ray ray = AnchorRendererCamera.ScreenPointToRay(anchorPosition);
				RaycastHit hitObj;
				// Hits beyond 100 units, or misses of the plane, leave the anchor where it was for
				// this frame.
				if (AnchorPlaneRaycast.Raycast(ray, out hitObj, 100f))
				{
					// Lifts the point in world y by VerticalOffsetOnDrag before placing the
					// anchor.
					Vector3 point = hitObj.point + new Vector3(0, VerticalOffsetOnDrag,0);
					this.UpdateRealTime3dAnchorPositionFromDrag(point);
				}
			}
		}

		/// <summary>
		/// Called from the UI controls EndDrag event, bubbled up to avoid having the same event in several places in the view. E.g. May have the same event in canvas
		/// iamge but each can have their own targetted component.
		/// </summary>
		/// <param name="eventData"></param>
		public void OnEndDrag(BaseEventData eventData)
		{
			if (CanDragAnchor)
			{
				//This makes sure other parts of the code can ignore this ending to a mouse drag. E.g. are somewhere in update and check for mouse up.
				HadAnchorDragLastFrame = true;
				GameObject nearbyAnchor = null;
				if (AnchorTarget.transform.GetChild(0).GetComponent<UIStateManager>().IsStateActive("On"))
				{
					nearbyAnchor = AnchorTarget;
				}
				ViewModeId view = ViewModeId.Coronal;
				AnchorId id = AnchorId.Femur;

				this.GetDragAnchorViewAndBone(ref view, ref id);
				if (nearbyAnchor == null)
				{
					StepManagerRef.OnStepActionPerformed(OpStepActionId.DraggedAnchorToAnotherPoint);
				}
				else if (Vector2.Distance(AnchorDragged.GetComponent<RectTransform>().anchoredPosition, nearbyAnchor.GetComponent<RectTransform>().anchoredPosition) <= 20f)
				{
					StepManagerRef.OnStepActionPerformed(OpStepActionId.DragedAnchorToAnchorTarget);
				}

                // Undoes the 2x scale from OnBeginDrag.
                AnchorDragged.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		}

		/// <summary>
		/// The game object the user has tried to drag. Can try to assume but may not be the the object being dragged if the user uses more
		/// than one finger.
		/// </summary>
		GameObject AnchorDragged;

		/// <summary>
		/// Moves the children out to neutral parent. This is used to avoid children are affected by scale, position adjustment of parent, e.g. setting the femur position to world position just works
		/// it doesn't place all the anatomoy components in place. If scalemode is reset anywhere then the anatomy components at some point will scalemode required to make sure all have sane scaling.
		/// </summary>
		/// <param name="childrenOwner">Children owner.</param>
		/// <param name="allChildren">All children.</param>
		public static void MoveChildrenOut(Transform childrenOwner, List<Transform> allChildren)
		{
			// Children are collected before any reparenting. SetParent removes a child from
			// childrenOwner, so reparenting inside this loop would shift the indices and skip
			// children. The list is only appended to, so callers pass a fresh list.
			for (int i = 0; i < childrenOwner.childCount; i++)
			{
				allChildren.Add(childrenOwner.GetChild(i));
			}

			for (int i = 0; i < allChildren.Count; i++)
			{
				// SetParent keeps world placement by default. The children therefore stay put
				// while the owner moves, and MoveChildrenIn reattaches them at their unchanged
				// world pose.
				allChildren[i].SetParent(childrenOwner.parent);
			}
		}

		/// <summary>
		/// Moves the children to the owner. Used to move the sacle-free and placefree anatomy assumed children to the prosthesis. So its scale and position is not affected
		/// when the bones are aligned/placed in corerct position visually.
		/// </summary>
		/// <param name="childrenOwner">Children owner.</param>
		/// <param name="allChildren">All children.</param>
		public static void MoveChildrenIn(Transform childrenOwner, List<Transform> allChildren)
		{
			for (int i = 0; i < allChildren.Count; i++)
			{
				allChildren[i].SetParent(childrenOwner);
			}
		}

		
		public void SetVisualAnchorFrom3D(Vector3 worldPosition, ViewModeId view, AnchorId id)
		{			
			var uiScaler = ScalerRef.GetComponent<RectTransform>();
			Vector3 viewportPosition = AnchorRendererCamera.WorldToViewportPoint(worldPosition);

            // Viewport y runs from 0 at the bottom to 1 at the top. Here y becomes the negative
            // distance from the top edge. For example, a scaler size of 1000x2000 and viewport
            // (0.5, 0.75) gives (500, -500).
            Vector2 uiPosition = new Vector2(viewportPosition.x * ScalerSize.x, -(1.0f - viewportPosition.y) * ScalerSize.y );

            GameObject anchor = GetAnchor(id, view);
			anchor.GetComponent<RectTransform>().anchoredPosition = uiPosition;
		}

		#region helpers

		/// <summary>
		/// Runs from the component's context menu in the editor.
		/// </summary>
		[ContextMenu("Adjust Intraop Anchor")]
		public void HelperSetIntraopAnchorsToCustomPosition()
		{
			Vector3 pos = new Vector3( .00018f,.00184f,-0.00139f);
			SetAllFemurToCustomLocalPositionBeforeCustomAnchorCreation(pos);
		}

		#endregion

		public enum AnchorId
		{
			Femur,
			Tibia,
			Target,
		}
	}
}
