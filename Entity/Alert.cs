namespace Entity
{
    /*Alerta exibido pelo front-end (AlertController devolve um registro por alerta)*/
    public class Alert
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string Module { get; set; }
        public string Menu { get; set; }
        public string Img { get; set; }
        public string TargetPipe { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public bool Ignored { get; set; }
        public bool Visible { get; set; }
    }
}
