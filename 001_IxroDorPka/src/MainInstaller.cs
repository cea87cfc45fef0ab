using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
public class MainInstaller : MonoBehaviour
{
    [SerializeField] ImplantSettings tibiaImplantSettings;
    [SerializeField] ImplantSettings femurImplantSettings;
    public bool EditorPlayTest = false;

    GameObject canvas;
    
    internal IInputService InputControl;


    // Use this for initialization
    public void Start()
    {
        this.canvas = FindObjectOfType<UnityEngine.Canvas>().gameObject;
        this.InputControl = bindInput();

        Undo undo = new Undo();
        var workspaceControl = this.canvas.GetComponentInChildren<WorkspaceController>(true);
        var workspaceView = this.canvas.GetComponentInChildren<WorkspaceView>(true);
        var graphHelper = FindObjectOfType<GraphHelper>();
        var graphView = this.canvas.GetComponentInChildren<GraphView>(true);
        var boneTransitions = this.canvas.GetComponentInChildren<BoneTransitions>(true);
        var workspaceRef = this.canvas.GetComponentInChildren<WorkspaceReferences>(true);
        var workspaceNavigation = new WorkspaceNavigation();
        var learnModeControl = this.canvas.GetComponentInChildren<LearnModeController>(true);
        learnModeControl.Construct(workspaceRef);
        var learnModeView = this.canvas.GetComponentInChildren<LearnModeView>(true);
        var testModeControl = this.canvas.GetComponentInChildren<TestModeControl>(true);
        var trayView = this.canvas.GetComponentInChildren<TrayView>(true);

        workspaceNavigation.Construct(undo, graphHelper);
        workspaceControl.Construct(workspaceView, boneTransitions, workspaceRef, workspaceNavigation, graphHelper, learnModeView);
        trayView.Construct(workspaceNavigation, workspaceControl, undo);

        graphHelper.ImplantStateUpdated += graphView.ImplantStateUpdated; //Action delegate
        graphHelper.ProudnessUpdate += trayView.ProudnessUpdate; //Action<float> delegate
        graphHelper.TipDistanceUpdate += trayView.TipDistanceUpdate; //Action<float> delegate
        boneTransitions.TransitionFinished += workspaceControl.TransitionFinished; //Action<Transform> delegate
        boneTransitions.TransitionFinished += graphHelper.TransitionFinished; //Action<Transform> delegate
        learnModeControl.NavigationButtonPressed += workspaceControl.NavigationButtonPressed;
        learnModeControl.NavigationButtonPressed += boneTransitions.NavigationButtonPressed;

        graphHelper.Init();
        workspaceRef.Init();
        workspaceControl.Init();
        learnModeControl.Init();
        testModeControl.Init();

#if UNITY_EDITOR
        bool testMode = this.EditorPlayTest;
#else
        bool testMode = true;
        if (AppSingleton.Instance != null)
            testMode = AppSingleton.Instance.PkaTestMode;
#endif

        if (testMode)
        {
            testModeControl.StartTest();
        }
        else
        {
            workspaceControl.OpenLearnMode(workspaceView);
        }
    }


    private IInputService bindInput()
    {
            return new TouchInput (Camera.main);
    }


    public void StartTestMode()
    {
        if (AppSingleton.Instance != null)
            AppSingleton.Instance.PkaSim(true);

    }

    public void CloseButton()
    {
        if (AppSingleton.Instance != null && AppSingleton.Instance.PkaTestMode)
            AnalyticsUnity.EndTestPhase(0, false);
        MainInstaller.ExitPka();
    }

    internal static void ExitPka()
    {
        if (AppSingleton.Instance != null && !AppSingleton.Instance.PkaTestMode)
            AnalyticsUnity.EndLearnPhase();
        if (AppSingleton.Instance != null)
            AppSingleton.Instance.UnloadZalrofen();

    }
}
}
