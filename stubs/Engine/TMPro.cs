// Stand-in for TextMeshPro's text (TMPro): no renderer here, so each new text is printed on the console.
using System;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        string value;

        public string text
        {
            get => value;
            set
            {
                if (value != this.value)
                    Console.WriteLine(value);
                this.value = value;
            }
        }
    }
}
