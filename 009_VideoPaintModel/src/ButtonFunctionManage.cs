namespace VideoPaint.Model
{
    /// <summary>
    /// Maps hardware button indices 0, 1 and 2 to ButtonFunction_1, _2 and _3.
    /// </summary>
    public class ButtonFunctionManage
    {


        public ButtonFunction ButtonFunction_1 { get; set; }
         
   
        
        public ButtonFunction ButtonFunction_2 { get; set; }

     
        public ButtonFunction ButtonFunction_3 { get; set; }
   
         
        /// <summary>
        /// Defaults: first button rotates right, second zooms in, third zooms out.
        /// </summary>
        public ButtonFunctionManage()
        {
            ButtonFunction_1 = ButtonFunction.RotateRight;
            ButtonFunction_2 = ButtonFunction.ZoomIn;
            ButtonFunction_3 = ButtonFunction.ZoomOut;
        }

        /// <summary>
        /// Any index of 3 or more yields ButtonFunction.None rather than an error.
        /// </summary>
        public ButtonFunction GetButtonFunction(byte Btnindex)
        {
            if(Btnindex>=3)
            {
                return ButtonFunction.None;
            }
            else if (Btnindex==0)
            {
                return this.ButtonFunction_1;
            }
            else if (Btnindex == 1)
            {
                return this.ButtonFunction_2;
            }
            else  if (Btnindex ==2)
            {
                return this.ButtonFunction_3;
            }
            return  ButtonFunction.None;
        }

    }
}
