namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The kind of device the app runs on; unset until the boot scene or the scene's own default sets it.
    /// </summary>
    public enum DeviceModeId
    {
        Uninitialized = 0,
        Phone,
        Tablet,
    }

    /// <summary>
    /// The views of the knee; the first three are the order of anchors and highlights per bone.
    /// </summary>
    public enum ViewModeId
    {
        Coronal = 0,
        Transverse = 1,
        Saggital = 2,
        Help,
        VirtualFront,
    }

    /// <summary>
    /// A bone in a view, as 1 + view + 3 * bone.
    /// </summary>
    public enum ImplantViewEditorModeId
    {
        None,
        FemurTopBoneCoronal,
        FemurTopBoneTransverse,
        FemurTopBoneSaggital,
        TibiaBottomBoneCoronal,
        TibiaBottomBoneTransverse,
        TibiaBottomBoneSaggital,
    }

    public enum BoneType
    {
        Femur,
        Tibia,
    }

    /// <summary>
    /// What the user did, reported to the step manager of the active mode.
    /// </summary>
    public enum OpStepActionId
    {
        ClickedFemur,
        ClickedTibia,
        DragedAnchorToAnchorTarget,
        DraggedAnchorToAnotherPoint,
        IncreasedFemurImplantSize,
        DecreasedFemurImplantSize,
        IncreasedTibiaImplantSize,
        DecreasedTibiaImplantSize,
        RotationLeft,
        RotationRight,
        BottomRotationLeft,
        BottomRotationRight,
        MoveUp,
        MoveDown,
        MoveLeft,
        MoveRight,
        BottomMoveUp,
        BottomMoveDown,
        ChangeBoneAngleView,
        OnCapturePose,
    }
}
