/*
 * Runs a multiple-choice test one question at a time through a PopupChoice popup on the given
 * Canvas. Other code adds questions through the static AddQuestion wrappers, which go to the
 * single Instance set in Start. Begin then resets the counters, optionally shuffles, and shows the
 * first question. Each answer click returns to AnswerHandler, which scores it, may store the
 * chosen text in the active script's Properties, and loads the next question. After the last
 * question it either shows a score popup, whose Ok clears Running through FinishHandler, or clears
 * Running at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class Questionnaire : MonoBehaviour
{

    public GameObject Canvas;
    public PopupChoice Popup;
    public string FinishString = "Congratulations. You have completed the Test.";

    [System.Serializable]
    public class Question
    {
        public string QuestionTitle;
        public List<string> Answers;
        public int CorrectAnswer;
        public Texture2D image;
        /// <summary>
        /// Key under which the chosen answer text is stored in the active script's Properties; the
        /// string "NULL" means the answer is not stored.
        /// </summary>
        public string QuestionIndex = "0";
    }


    public string QuestionTitle;
    /// <summary>
    /// Answer shuffling only takes effect when question shuffling is also on, because Begin checks
    /// ShuffleAnswers inside the ShuffleQuestions branch.
    /// </summary>
    public static bool ShuffleQuestions = false;
    public static bool ShuffleAnswers = false;
    public int CorrectAnswers;
    public int TotalAnswers;
    public int CurrentQuestion;

    public List<Question> Questions;
    public GameObject AnswerButton;

    /// <summary>
    /// Set in Start; every static entry point goes through it, so they work only after this
    /// component has started.
    /// </summary>
    static public Questionnaire Instance;
    private ScriptSystem2 ActiveScript;

    static public bool Running=false;

    static public bool ShowScore=false;
    void Start()
    {
		Instance=this;
    }

    static public void SetActiveScript(ScriptSystem2 Scr)
    {
        Instance.ActiveScript = Scr;
    }

    // Update is called once per frame
    void Update()
    {

    }

    void CancelActiveScript()
    {
        if (ActiveScript != null)
            ActiveScript.Stop();
        ActiveScript = null;

    }

    /// <summary>
    /// num is the index of the clicked item in the current question's Answers; code is not used
    /// here.
    /// </summary>
    public void AnswerHandler( int num, string code)
    {
        if (num == Questions[CurrentQuestion].CorrectAnswer)
        {
            Debug.Log("Correct!");
            CorrectAnswers++;
        }
        else
            Debug.Log("Incorrect!");

        if (Questions[CurrentQuestion].QuestionIndex != "NULL")
        {
            ActiveScript.Properties.Add(Questions[CurrentQuestion].QuestionIndex, Questions[CurrentQuestion].Answers[num]);
        }

        CurrentQuestion++;

        if (CurrentQuestion < Questions.Count)
        {

            LoadQuestion(Questions[CurrentQuestion]);
        }
        else
        {
            if (ShowScore)
            {
                Debug.Log("Questionaire complete, you scored " + CorrectAnswers + " out of " + TotalAnswers);
                Popup.gameObject.SetActive(true);


                Popup.Items.Clear();
                Popup.Items.Add("Ok");
                Popup.ClickHandler = FinishHandler;
                Popup.PopupAt(400, 600, PopupChoice.AppearOnSide.left, Canvas, FinishString + "\nYou scored " + CorrectAnswers + " out of " + TotalAnswers);
            }
            else
                Running = false;
        }

    }

    public void FinishHandler(int num, string code)
    {
        Running = false;
    }


    static public void BeginTest()
    {
        Instance.Begin();
    }

    public void Begin()
    {
        if (Questions.Count <= 0)
        {
            Debug.Log("Error: No Questions Loaded");
            return;

        }
        Running = true;
        CurrentQuestion = 0;
        CorrectAnswers = 0;
        TotalAnswers = Questions.Count;

        if (ShuffleQuestions)
        {
            // Seeds from whole seconds since startup, so two tests begun within the same second
            // get the same order.
            Random.InitState((int)Time.time);
            // Shuffle drains the list it is given, so its result must be assigned back.
            Questions = Shuffle(Questions);
            if (ShuffleAnswers)
            {
                foreach (Question Q in Questions)
                    ShuffleAnswer(Q);
            }
        }

        LoadQuestion(Questions[CurrentQuestion]);

    }

    public void LoadQuestion(Question Q)
    {

        Popup.gameObject.SetActive(true);


        // The popup gets the question's own list, not a copy.
        Popup.Items = Q.Answers;
        Popup.ClickHandler = AnswerHandler;
        Popup.PopupAt(400, 600, PopupChoice.AppearOnSide.left, Canvas, Q.QuestionTitle, Q.image);

    }


    /// <summary>
    /// Builds a new list by repeatedly drawing a random remaining element and removing it from
    /// Pile, so Pile is left empty.
    /// </summary>
    public List<Question> Shuffle(List<Question> Pile)
    {
        List<Question> L = new List<Question>();

        while (Pile.Count > 0)
        {
            int Q = Random.Range(0, Pile.Count);
            if (Q == Pile.Count)
                Q--;
            Question P = Pile[Q];
            L.Add(P);
            Pile.Remove(P);
        }

        return L;
    }


    /// <summary>
    /// Replaces Q.Answers with a shuffled list and moves CorrectAnswer to follow the correct text:
    /// with Answers [A, B, C] and CorrectAnswer 2, if C is drawn first it lands at index 0 and
    /// CorrectAnswer becomes 0.
    /// </summary>
    public void ShuffleAnswer(Question Q)
    {
        List<string> Ss = new List<string>();

        string Correct = Q.Answers[Q.CorrectAnswer];

        while (Q.Answers.Count > 0)
        {
            int Pile = Random.Range(0, Q.Answers.Count);
            if (Pile == Q.Answers.Count)
                Pile--;
            string A = Q.Answers[Pile];
            if (Correct == A)
                Q.CorrectAnswer = Ss.Count;
            Ss.Add(A);
            Q.Answers.Remove(A);
        }

        Q.Answers = Ss;

    }

    /// <summary>
    /// Same draw on a caller's list, which it empties; the new index of the correct answer comes
    /// out through newCorrectAnswer, which stays 0 when CorrectAnswer is outside the list.
    /// </summary>
    public List<string> ShuffleAnswer(List<string> Pile, int CorrectAnswer, out int newCorrectAnswer)
    {
        List<string> Ss = new List<string>();

        int A1 = 0;

        string Correct = (CorrectAnswer >= 0 && CorrectAnswer < Pile.Count) ? Pile[CorrectAnswer] : null;

        while (Pile.Count > 0)
        {
            int Q = Random.Range(0, Pile.Count);
            if (Q == Pile.Count)
                Q--;
            string A = Pile[Q];
            if (Correct != null && A == Correct)
                A1 = Ss.Count;
            Ss.Add(A);
            Pile.Remove(A);
        }


        newCorrectAnswer = A1;
        return Ss;

    }


    static public void ClearQuestions()
    {
        Instance.Questions.Clear();
    }


    /// <summary>
    /// Index defaults to "NULL", so answers to these questions are not written to the script
    /// Properties.
    /// </summary>
    static public void AddQuestion(string Q, string[] Answers, int Correct,string Index="NULL")
    {
        Instance.AddQ(Q, Answers, Correct,Index);
    }

    static public void AddQuestion(string Q, string[] Answers, int Correct,Texture2D Image, string Index="NULL")
    {
        Instance.AddQ (Q,Answers,Correct,Image,Index);
        }


    /// <summary>
    /// Copies the Answers array into a fresh list, so later changes to the caller's array do not
    /// reach the question.
    /// </summary>
    public void AddQ(string Q, string[] Answers, int Correct, Texture2D Image, string Index="NULL")
    {
        Question Nq = new Question();
        Nq.QuestionTitle = Q;
        Nq.CorrectAnswer = Correct;
        Nq.Answers = new List<string>();
        Nq.QuestionIndex = Index;

        foreach (string A in Answers)
        {
            Nq.Answers.Add(A);
        }

        Nq.image = Image;

        Questions.Add(Nq);
    }

    public void AddQ(string Q, string[] Answers, int Correct,string Index="NULL")
    {
        Question Nq = new Question();
        Nq.QuestionTitle = Q;
        Nq.CorrectAnswer = Correct;
        Nq.Answers = new List<string>();
        Nq.QuestionIndex = Index;

        foreach (string A in Answers)
        {
            Nq.Answers.Add(A);
        }

        Questions.Add(Nq);
    }
}
